/*
 * Shows one tutorial step at a time in a singleton window, with text, an optional image and
 * next/previous buttons. Awake stores the static instance and registers for async init, and
 * AsyncInit resolves the text wrapper. The static ShowTutorial resets the given tutorial, starts
 * its first step, sets the buttons, fills the UI, brings the window to the front and shows it,
 * unless alwaysHide is set. The button handlers forward to the current tutorial's navigation and
 * refresh the UI from the step it returns.
 */
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.UI;
using System.Collections.Generic;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Core.Unity.AsyncInit;

namespace ZALRAZO.Unity.XR.Tutorial
{
    using IEnumerator = System.Collections.IEnumerator;

    public class UITutorial : MonoBehaviour, IAsyncInitable
    {
        /// <summary>
        /// Set in Awake; every static method reads it, so they need an awakened UITutorial.
        /// </summary>
        public static UITutorial instance { get; private set; }

        [SerializeField]
        [Required]
        private Transform _textTransform;
        private ITextMeshProUGUI_Wrapper _text;

        [SerializeField]
        [Required]
        private Image _image;

        [SerializeField]
        [Required]
        private Button _nextButton;

        [SerializeField]
        [Required]
        private Button _previousButton;

        /// <summary>
        /// When true, both ShowTutorial and Show do nothing.
        /// </summary>
        public bool alwaysHide { get; set; }

        /// <summary>
        /// Filled by RegisterTutorial and searched only by ShowTutorial(string).
        /// </summary>
        private List<ITutorialProcess> _registeredTutorials = new List<ITutorialProcess>();
        private ITutorialProcess _currentTutorial;

        #region Implement IAsyncInitable.
        public string asyncInitFamily => "003_XR_UI";

        public bool asyncInitDone { get; private set; }
        public event AsyncInitDoneEvent OnAsyncInitDone;
        #endregion

        public void Awake()
        {
            instance = this;
            AsyncInitializerManager.Register(this, 1);
        }

        public void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
        }

        public IEnumerator AsyncInit()
        {
            yield return null;

            _text = _textTransform.GetComponent<ITextMeshProUGUI_Wrapper>();

            asyncInitDone = true;
        }

        public static void RegisterTutorial(ITutorialProcess tutorial)
        {
            instance._registeredTutorials.Add(tutorial);
        }

        public static void ShowTutorial(ITutorialProcess tutorial)
        {
            if (!instance.alwaysHide)
            {
                tutorial.RefreshTutorial();

                instance._currentTutorial = tutorial;
                TutorialStep step = tutorial.StartStep(0);

                instance._nextButton.interactable = true;
                // Starting at step 0, Previous is disabled and Next is enabled.
                instance._previousButton.interactable = false;

                instance.UpdateUI(step);

                // Moving to last sibling draws this window above its sibling UI.
                instance.transform.SetAsLastSibling();
                instance.Show();
            }
        }

        /// <summary>
        /// Every tutorial with a matching ID is shown in turn, so with duplicate IDs the last match
        /// becomes current.
        /// </summary>
        public static void ShowTutorial(string ID)
        {
            for (int i = 0; i < instance._registeredTutorials.Count; i++)
            {
                if (instance._registeredTutorials[i].ID == ID)
                {
                    ShowTutorial(instance._registeredTutorials[i]);
                }
            }
        }

        public void OnClickNext()
        {
            var step = _currentTutorial.NextStep();
            // Next is disabled once the returned step's ID equals the last index. With 3 steps,
            // reaching ID 2 disables it. This relies on IDs matching array indices.
            _nextButton.interactable = !(step.ID == _currentTutorial.steps.Length - 1);
            _previousButton.interactable = true;
            UpdateUI(step);
        }

        public void OnClickPrevious()
        {
            var step = _currentTutorial.PreviousStep();
            _nextButton.interactable = true;
            // Previous is disabled again once the step with ID 0 is reached.
            _previousButton.interactable = !(step.ID == 0);
            UpdateUI(step);
        }

        public void OnClickClose()
        {
            _currentTutorial.CloseTutorial();
            Hide();
        }

        void Show()
        {
            if (!instance.alwaysHide)
            {
                GetComponent<UIWindow>().Show();
            }
        }

        /// <summary>
        /// A null sprite leaves the previous image assigned but hides the image's parent object.
        /// </summary>
        void UpdateUI(TutorialStep tutorialStep)
        {
            _text.text = tutorialStep.uiText;
            if (tutorialStep.sprite != null)
            {
                _image.sprite = tutorialStep.sprite;
            }

            // Hide image if no sprite
            _image.transform.parent.gameObject.SetActive(tutorialStep.sprite != null);

            // Re-runs stretching under this window so text-fitted elements follow the new text.
            UIStretchToParent.PropagateToChildren(this.transform, null);
        }

        public void Hide()
        {
            GetComponent<UIWindow>().Hide(false);
        }
    }
}
