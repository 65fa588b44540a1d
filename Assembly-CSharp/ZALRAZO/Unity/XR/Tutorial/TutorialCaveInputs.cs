/*
 * Runs a tutorial sequence for CAVE inputs. AsyncInit waits one frame, creates an empty blink list
 * and marks init done, but opens no display. StartStep clears that list before the base class
 * picks the step, and Update blinks it every frame while the sequence is active. ShowTutorial
 * waits for the shared async initializer, loads and renumbers the steps from JSON, then hands this
 * sequence to UITutorial. AsyncInit must run before StartStep or Update, since both dereference
 * the list it creates.
 */
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.XR.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UE = UnityEngine;
using ZALRAZO.Core.Unity.AsyncInit;

namespace ZALRAZO.Unity.XR.Tutorial
{
    /// <summary>
    /// CAVE tutorial: it never starts its own display from AsyncInit.
    /// </summary>
    public class TutorialCaveInputs : TutorialSequenceBase
    {
        #region fields
        [SerializeField, Required]
        private string _jsonFile;

        /// <summary>
        /// Null until AsyncInit runs.
        /// </summary>
        BlinkingElements _blinkingElements;
        #endregion fields

        #region TutorialSequenceBase
        public override string jsonFile => _jsonFile;
        public override IEnumerator AsyncInit()
        {
            yield return null;
            _blinkingElements = new BlinkingElements();
            asyncInitDone = true;
        }

        public override TutorialStep StartStep(int id)
        {
            _blinkingElements.Clear();

            // When the base returns null, no arguments are read and null is returned as is.
            TutorialStep tutorialStep = base.StartStep(id);

            if (tutorialStep != null)
            {
                // Button arguments are parsed but nothing is highlighted with the result, so the
                // blinking list stays empty after Clear.
                for (int i = 0; i < tutorialStep.arguments.Count; i++)
                {
                    switch (tutorialStep.arguments[i].type)
                    {
                        case ArgumentType.buttonID:

                            ButtonID button;
                            Enum.TryParse(tutorialStep.arguments[i].value, out button);
                            break;

                        case ArgumentType.other:
                            break;
                    }
                }
            }

            return tutorialStep;
        }
        private void Update()
        {
            if (active == true)
            {
                // The blink state advances once per rendered frame, so its pace follows the frame
                // rate.
                _blinkingElements.Blink();
            }
        }

        private IEnumerator ShowTutorial()
        {
            // Polls every frame, so the JSON is read only after the shared initializer reports
            // nothing left to initialize.
            yield return new WaitUntil(() => { return AsyncInitializerManager.instance.needInit == false; });
            // Steps are renumbered from 0 in file order, so each ID matches its array index.
            steps = TutorialStep.ReadJSONFile(jsonFile, true);

            // A null result from ReadJSONFile skips both renumbering and showing the UI.
            if (steps != null)
            {
                for (int i = 0; i < steps.Length; i++)
                {
                    steps[i].ID = i;
                }

                UITutorial.ShowTutorial(this);
            }
        }
        #endregion TutorialSequenceBase
    }
}
