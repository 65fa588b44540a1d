/*
 * Runs a tutorial sequence for Rift controller inputs and highlights the controller buttons that
 * each step names. AsyncInit waits one frame, creates the blink list and, in the editor only,
 * starts ShowTutorial before marking init done. StartStep clears the old highlights, lets the base
 * class pick the step, then adds every matching button of every controller under the active user.
 * Update blinks those buttons while the sequence is active. ShowTutorial waits for the shared
 * initializer, loads the steps from JSON, renumbers them and opens UITutorial.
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
    /// Rift tutorial: it only shows itself automatically when running in the editor.
    /// </summary>
    public class TutorialRiftInputs : TutorialSequenceBase
    {
        #region fields
        [SerializeField, Required]
        private string _jsonFile;

        /// <summary>
        /// Created in AsyncInit. StartStep and Update both use it, so they need AsyncInit to have
        /// run first.
        /// </summary>
        BlinkingElements _blinkingElements;
        #endregion fields

        #region TutorialSequenceBase
        public override string jsonFile => _jsonFile;
        public override IEnumerator AsyncInit()
        {
            yield return null;
            _blinkingElements = new BlinkingElements();
            // asyncInitDone is set right after the coroutine starts, so it doesn't wait for the
            // tutorial to appear.
            if (UnityEngine.Application.isEditor)
            {
                StartCoroutine(ShowTutorial());
            }
            asyncInitDone = true;
        }

        public override TutorialStep StartStep(int id)
        {
            // Highlights from the previous step are cleared before the new step adds its own.
            _blinkingElements.Clear();

            TutorialStep tutorialStep = base.StartStep(id);

            if (tutorialStep != null)
            {
                for (int i = 0; i < tutorialStep.arguments.Count; i++)
                {
                    switch (tutorialStep.arguments[i].type)
                    {
                        case ArgumentType.buttonID:

                            ButtonID button;
                            // Button names that don't parse are skipped. A parsed button blinks
                            // yellow on every controller model that has that button.
                            if (System.Enum.TryParse(tutorialStep.arguments[i].value, out button))
                            {
                                // Only controllers on active objects under the active user are
                                // searched. With two controllers that both have the button, two
                                // elements are added.
                                foreach (XRController xRController in NotifyManager.instance.activeUser.transform.GetComponentsInChildren<XRController>())
                                {
                                    // A null transform means this controller model has no such
                                    // button, and that controller adds nothing.
                                    Transform buttonTransform = xRController.activeModel.GetButton(button);
                                    if (buttonTransform != null)
                                    {
                                        _blinkingElements.AddElement(buttonTransform.gameObject, Highlight.Color.Yellow);
                                    }
                                }
                            }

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
                // Runs every frame, so elements added by StartStep blink from the next frame on.
                _blinkingElements.Blink();
            }
        }

        private IEnumerator ShowTutorial()
        {
            // Delays loading until the shared initializer reports no pending init.
            yield return new WaitUntil(() => { return AsyncInitializerManager.instance.needInit == false; });
            steps = TutorialStep.ReadJSONFile(jsonFile, true);

            if (steps != null)
            {
                // Whatever IDs the JSON holds, a three-step file ends with IDs 0, 1 and 2 in file
                // order.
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
