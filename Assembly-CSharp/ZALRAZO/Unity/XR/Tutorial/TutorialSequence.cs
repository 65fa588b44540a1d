/*
 * Runs a tutorial as an ordered array of steps with a current index. Navigation clamps to the
 * array or restarts at the first step. The concrete sequence reads its steps from a JSON file and,
 * for each step, outlines the controller buttons named in that step's arguments. Both types
 * register with AsyncInitializerManager in Awake and unregister in OnDestroy. In the editor, the
 * concrete class's AsyncInit starts a coroutine. That coroutine waits until the manager needs no
 * more initialization, loads and numbers the steps, and hands the sequence to UITutorial. While
 * the sequence is active, Update makes the highlighted buttons blink every frame.
 */
using ZALRAZO.Core.Unity.Validator;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.AsyncInit;

namespace ZALRAZO.Unity.XR.Tutorial
{
    using IEnumerator = System.Collections.IEnumerator;

    public abstract class TutorialSequenceBase : MonoBehaviour, ITutorialProcess, IGameObject, IAsyncInitable
    {
        /// <summary>
        /// UITutorial.ShowTutorial(string) compares this value against registered tutorials to pick
        /// which one to show.
        /// </summary>
        [SerializeField]
        [Required]
        protected string _id;
        [SerializeField]
        protected bool _editorOnly = true;

        #region Implement IGameObject
        Transform IGameObject.transform
        {
            get => this.transform;
        }
        GameObject IGameObject.gameObject
        {
            get => this.gameObject;
        }
        bool IGameObject.enabled
        {
            get => enabled;
            set => enabled = value;
        }
        #endregion

        public abstract System.Collections.IEnumerator AsyncInit();

        public virtual string jsonFile { get; protected set; }

        public virtual TutorialStep[] steps { get; protected set; }
        public string ID => _id;

        /// <summary>
        /// Holds -1 whenever StartStep was asked for an index outside the steps array.
        /// </summary>
        public int currentStepID { get; protected set; }
        /// <summary>
        /// Set true by every StartStep call, even an out-of-range one, and set false only by
        /// CloseTutorial.
        /// </summary>
        public bool active { get; private set; }

        public string asyncInitFamily => "003_XR_UI";

        public bool asyncInitDone { get; protected set; }
        public event AsyncInitDoneEvent OnAsyncInitDone;

        public void Awake()
        {
            AsyncInitializerManager.Register(this, 1);
        }

        public void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
        }

        /// <summary>
        /// Returns the step at a valid index and records that index. Any other index sets the
        /// current index to -1 and returns null. With 3 steps, StartStep(3) gives null and -1.
        /// steps must already be assigned.
        /// </summary>
        public virtual TutorialStep StartStep(int id)
        {
            active = true;
            TutorialStep step = null;
            if (id >= 0 && id < steps.Length)
            {
                currentStepID = id;
                step = steps[id];
            }
            else
            {
                currentStepID = -1;
            }
            return step;
        }

        /// <summary>
        /// Steps back one place; from step 0, or from -1 after running off the end, it restarts at
        /// step 0. From step 2 it goes to step 1.
        /// </summary>
        public virtual TutorialStep PreviousStep()
        {
            TutorialStep step;
            if (currentStepID > 0)
            {
                currentStepID--;
                step = StartStep(currentStepID);
            }
            else
            {
                step = StartStep(0);
            }
            return step;
        }

        /// <summary>
        /// Moves forward from a valid index. Passing the last step makes StartStep return null and
        /// set the index to -1, and the next call then restarts at 0. With 3 steps: 2 goes to 3,
        /// which returns null and sets -1; the next call returns step 0.
        /// </summary>
        public virtual TutorialStep NextStep()
        {
            TutorialStep step;
            if (currentStepID >= 0 && currentStepID < steps.Length + 1)
            {
                currentStepID++;
                step = StartStep(currentStepID);
            }
            else
            {
                step = StartStep(0);
            }
            return step;
        }

        /// <summary>
        /// UITutorial calls this before starting step 0; the base implementation does nothing.
        /// </summary>
        public virtual void RefreshTutorial()
        {

        }

        public virtual void CloseTutorial()
        {
            active = false;
        }
    }

    public class TutorialViveInputs : TutorialSequenceBase
    {
        [SerializeField]
        [Required]
        private string _jsonFile;
        public override string jsonFile { get => _jsonFile; }

        private BlinkingElements _blinkingElements;

        /// <summary>
        /// Waits one frame before creating the highlighter, so StartStep and Update must not run
        /// before this point.
        /// </summary>
        public override IEnumerator AsyncInit()
        {
            yield return null;
            _blinkingElements = new BlinkingElements();

            // The tutorial is only shown automatically when running inside the editor;
            // asyncInitDone is set either way.
            if (Application.isEditor)
            {
                StartCoroutine(ShowTutorial());
            }
            asyncInitDone = true;
        }

        public override TutorialStep StartStep(int id)
        {
            // Clearing first ensures that only the buttons of the step being started keep
            // blinking.
            _blinkingElements.Clear();

            var step = base.StartStep(id);
            if (step != null)
            {
                for (int i = 0; i < step.arguments.Count; i++)
                {
                    switch (step.arguments[i].type)
                    {
                        case ArgumentType.buttonID:
                            // An argument value is parsed as a ButtonID name, and values that do
                            // not parse are skipped. Every XRController under the active user's
                            // transform is searched, so the matching button on each controller is
                            // outlined in white.
                            if (System.Enum.TryParse(step.arguments[i].value, out ButtonID buttonID))
                            {
                                var controllers = NotifyManager.instance.activeUser.transform.GetComponentsInChildren<XRController>();
                                foreach (var controller in controllers)
                                {
                                    var button = controller.activeModel.GetButton(buttonID);
                                    if (button != null)
                                    {
                                        _blinkingElements.AddElement(button.gameObject, Highlight.Color.White, true, OutlineMode.OutlineAll);
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            return step;
        }

        void Update()
        {
            if (active)
            {
                _blinkingElements.Blink();
            }
        }

        private System.Collections.IEnumerator ShowTutorial()
        {
            // Waits until every registered async initializer, including UITutorial, has finished.
            yield return new WaitUntil(() => !AsyncInitializerManager.instance.needInit);
            // The path is resolved against the tutorial save folder; the result is null when the
            // file is missing.
            steps = TutorialStep.ReadJSONFile(jsonFile, true);
            if (steps != null)
            {
                for (int i = 0; i < steps.Length; i++)
                {
                    // Step IDs are set equal to their indices because UITutorial compares step.ID
                    // with the array bounds to enable or disable its buttons.
                    steps[i].ID = i;
                }
                UITutorial.ShowTutorial(this);
            }
        }
    }
}
