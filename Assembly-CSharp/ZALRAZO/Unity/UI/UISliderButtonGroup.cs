/*
 * Makes a set of UISliderButton toggles mutually exclusive, like radio buttons. AsyncInit can
 * gather child toggles, including inactive ones, and subscribes each one with its index;
 * RegisterSlider adds more later. OnValueChanged turns the others off when one turns on and,
 * unless _allowSwitchOff is set, refuses to let the active toggle turn off.
 */
using System.Collections;
using System.Collections.Generic;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Validator;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.UI
{
    public class UISliderButtonGroup : SimpleAsyncInitable
    {
        [SerializeField]
        private bool _autoFindInChildren = true;

        [SerializeField]
        [Required]
        private List<UISliderButton> _sliderButtons;

        [SerializeField] private bool _allowSwitchOff;

        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.UI_02;

        public override IEnumerator AsyncInit()
        {
            yield return null;

            if (_autoFindInChildren)
            {
                _sliderButtons = new List<UISliderButton>(GetComponentsInChildren<UISliderButton>(true));
            }

            for (int i = 0; i < _sliderButtons.Count; i++)
            {
                // A copy per iteration, so each lambda keeps its own index instead of the shared
                // loop variable.
                int copyIndex = i;
                _sliderButtons[i].OnValueChanged += result =>
                {
                    return OnValueChanged(result, copyIndex);
                };
            }

            asyncInitDone = true;
        }

        public void RegisterSlider(UISliderButton newSliderButton)
        {
            // The new entry's index is the count before Add.
            int lastIndex = _sliderButtons.Count;
            _sliderButtons.Add(newSliderButton);
            _sliderButtons[lastIndex].OnValueChanged += result =>
            {
                return OnValueChanged(result, lastIndex);
            };
        }

        private bool OnValueChanged(bool result, int index)
        {
            bool validate = true;
            if (result)
            {
                //Switch off all other sliders
                for (int i = 0; i < _sliderButtons.Count; i++)
                {
                    if (i != index)
                    {
                        if (_sliderButtons[i].value)
                        {
                            // Passing withCallback as false keeps these changes from re-entering
                            // this handler.
                            _sliderButtons[i].SetValue(false, true, false);
                        }
                    }
                }
            }

            if (!_allowSwitchOff)
            {
                if (!result)
                {
                    validate = false;
                    // Returning false stops the caller from storing false; because its value is
                    // still true, this call only snaps the knob back without a tween or callback.
                    _sliderButtons[index].SetValue(true, false, false);
                }
            }

            return validate;
        }
    }
}
