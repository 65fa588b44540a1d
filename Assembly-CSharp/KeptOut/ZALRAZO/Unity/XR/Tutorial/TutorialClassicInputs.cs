/*
 * Builds a tutorial from a common JSON file plus one extra JSON file chosen by the active user's
 * input mapping, and shows it once async initialization has finished. AsyncInit starts the
 * ShowTutorial coroutine. That coroutine waits until AsyncInitializerManager no longer reports
 * needInit, calls RefreshTutorial to fill the inherited steps array, and passes this sequence to
 * UITutorial only when that array has entries.
 */
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Tutorial
{
    public class TutorialClassicInputs : TutorialSequenceBase
    {
        [SerializeField, Required]
        private string _commonJSONFile;

        [SerializeField, Required]
        private string _fullMouseJSONFile;

        [SerializeField, Required]
        private string _keyboardJSONFile;

        [SerializeField, Required]
        private string _controllerJSONFile;

        [SerializeField, Required]
        private string _fpsJSONFile;

        public override IEnumerator AsyncInit()
        {
            yield return null;
            // By operator precedence this reads as (isEditor && _editorOnly) || !_editorOnly, so
            // the tutorial is skipped only when _editorOnly is set and the game runs outside the
            // editor.
            if (Application.isEditor && _editorOnly || !_editorOnly)
            {
                StartCoroutine(ShowTutorial());
            }
            // Set right after the coroutine is started, so initialization is reported done without
            // waiting for the tutorial to appear.
            asyncInitDone = true;
        }

        private IEnumerator ShowTutorial()
        {
            // WaitUntil re-evaluates the lambda every frame, so the tutorial is built only after
            // the manager stops asking for initialization.
            yield return new WaitUntil(() => { return AsyncInitializerManager.instance.needInit == false; });

            RefreshTutorial();

            // RefreshTutorial can leave steps untouched, and so possibly null, when the common
            // file gives nothing; this check covers that case.
            if (steps != null && steps.Length != 0)
            {
                UITutorial.ShowTutorial(this);
            }
        }

        public override void RefreshTutorial()
        {
            // If the common file yields null, nothing is rebuilt and steps keeps its previous
            // value, even if the mapping-specific file would have loaded.
            TutorialStep[] commontSteps = TutorialStep.ReadJSONFile(_commonJSONFile, true);

            if (commontSteps != null)
            {
                List<TutorialStep> stepsList = new List<TutorialStep>(commontSteps);

                // Both keyboard mappings share one file. Mappings not listed here, such as
                // classicController, get only the common steps.
                switch (NotifyManager.instance.activeUser.input.mapping)
                {
                    case Mapping.fullKeyboard:
                    case Mapping.numpadKeyboard:

                        TutorialStep[] keyboardSteps = TutorialStep.ReadJSONFile(_keyboardJSONFile, true);
                        if (keyboardSteps != null)
                        {
                            stepsList.AddRange(keyboardSteps);
                        }
                        break;
                    case Mapping.controller:

                        TutorialStep[] controllerSteps = TutorialStep.ReadJSONFile(_controllerJSONFile, true);
                        if (controllerSteps != null)
                        {
                            stepsList.AddRange(controllerSteps);
                        }
                        break;
                    case Mapping.fullMouse:

                        TutorialStep[] mouseSteps = TutorialStep.ReadJSONFile(_fullMouseJSONFile, true);
                        if (mouseSteps != null)
                        {
                            stepsList.AddRange(mouseSteps);
                        }
                        break;

                    case Mapping.fps:
                        TutorialStep[] fpsSteps = TutorialStep.ReadJSONFile(_fpsJSONFile, true);
                        if (fpsSteps != null)
                        {
                            stepsList.AddRange(fpsSteps);
                        }
                        break;
                }

                // IDs are renumbered by position. For example, 3 common steps plus 2 keyboard
                // steps get IDs 0 to 4, and the keyboard steps start at 3.
                steps = stepsList.ToArray();
                for (int i = 0; i < steps.Length; i++)
                {
                    steps[i].ID = i;
                }
            }
        }
    }
}
