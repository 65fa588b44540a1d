/*
 * Makes a set of UISliderButtons act as radio buttons: switching one on switches the others off,
 * and unless _allowSwitchOff is set, switching the active one off is refused. AsyncInit gathers
 * the buttons, from the children when _autoFindInChildren is set, and subscribes each one with its
 * index; RegisterSlider adds more later.
 */
using System.Collections;
using System.Collections.Generic;

using ZALRAZO.Unity.Validator;

using UnityEngine;

namespace ZALRAZO.Unity.XR.UI
{
    public class UISliderButtonGroup : MonoBehaviour, IAsyncInitable
    {
        [SerializeField]
        private bool _autoFindInChildren = true;

        [SerializeField]
        [Required]
        private List<UISliderButton> _sliderButtons;

        [SerializeField]
        private bool _allowSwitchOff;

        public string asyncInitFamily => "003_XR_UI";

        public bool asyncInitDone { get; private set; }

        public void Awake()
        {
            AsyncInitializerManager.Register(this);
        }

        public void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
        }

        public IEnumerator AsyncInit()
        {
            yield return null;

            if (this._autoFindInChildren)
            {
                // Replaces the serialized list, and includes inactive children.
                this._sliderButtons = new List<UISliderButton>(this.GetComponentsInChildren<UISliderButton>(true));
            }

            for (int i = 0; i < this._sliderButtons.Count; i++)
            {
                int index = i; // the registered function acts on local scope, not global, so we need to track this value
                UISliderButton button = this._sliderButtons[i];

                button.OnValueChanged += r => OnValueChanged(r, index);
            }

            this.asyncInitDone = true;
        }

        public void RegisterSlider(UISliderButton newSliderButton)
        {
            int index = this._sliderButtons.Count;
            this._sliderButtons.Add(newSliderButton);

            UISliderButton button = this._sliderButtons[index];

            // The index was taken before Add, so it equals the button's position in the list.
            button.OnValueChanged += r => OnValueChanged(r, index);
        }

        /// <summary>
        /// result is the value the button asks for; the return decides whether that button's
        /// SetValue applies it.
        /// </summary>
        private bool OnValueChanged(bool result, int index)
        {
            bool newResult = true;

            if (result)
            {
                for (int i = 0; i < this._sliderButtons.Count; i++)
                {
                    if (i != index)
                    {
                        if (this._sliderButtons[i].value)
                        {
                            // Without a callback, so the other buttons do not re-enter this
                            // handler.
                            this._sliderButtons[i].SetValue(false, withCallback: false);
                        }
                    }
                }
            }

            if (!this._allowSwitchOff && !result)
            {
                newResult = false;
                // Re-snaps the still-on button without a callback; returning false then stops its
                // SetValue from storing false.
                this._sliderButtons[index].SetValue(true, false, false);
            }

            return newResult;
        }
    }
}
