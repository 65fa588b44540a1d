/*
 * Base for one page of the settings panel. Init records the owning window and the button linked to
 * the page. SetActive shows or hides the page and calls Refresh on each show, so displayed values
 * are current. Subclasses implement Refresh and use two helpers for syncing sliders and slider
 * buttons.
 */
namespace ZALRAZO.Unity.XR {
    using ZALRAZO.Core;
    using ZALRAZO.Core.Unity;
    using ZALRAZO.Core.Unity.UI;
    using ZALRAZO.Unity.UI;
    using ZALRAZO.Core.Unity.Events;
    using UnityEngine;
    using UnityEngine.UI;

    [ZALRAZOCustomEditor]
    public abstract class UISettingsPanelContentViewBase : CoreMonoBehaviour {
        #region Fields
        protected UIWindow _linkedWindow = null;
        #endregion

        #region Properties
        public abstract string uiName { get; }

        internal UIAdvancedButton linkedButton { get; private set; }
        #endregion

        #region Setup/Refresh/Clear Callbacks
        public virtual void Init(UIWindow linkedWindow, UIAdvancedButton linkedButton) {
            _linkedWindow = linkedWindow;
            this.linkedButton = linkedButton;
        }

        public virtual void SetActive(bool value) {
            gameObject.SetActive(value);
            if (value) {
                Refresh();
            }
        }

        public abstract void Refresh();
        #endregion

        #region Utils
        protected void RefreshSliderValue(Slider slider, float value) {
            slider.SetValueWithoutNotify(value);
            // The first UIValue found under the slider's parent gets the same number, so its label
            // matches the silently set slider.
            slider.transform.parent.GetComponentInChildren<UIValue>().value = value;
        }

        protected void SetupUISliderButton(UISliderButton uiSliderButton, bool defaultValue, SimpleBoolEvent OnValueChanged) {
            var buttonParent = uiSliderButton.GetComponentInParent<UIAdvancedButton>();
            if (!buttonParent.IsDestroyed()) {
                buttonParent.OnClick += delegate { uiSliderButton.SetValue(!uiSliderButton.value); };
            }
            // The default is applied before OnValueChanged is subscribed, so the caller's handler
            // does not run for it; a click on the enclosing button, if any, toggles the value.
            uiSliderButton.SetValue(defaultValue, false, false);
            uiSliderButton.OnValueChanged += OnValueChanged;
        }
        #endregion
    }
}
