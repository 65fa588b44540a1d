/*
 * Splits 100 percent among N labelled categories with N-1 sliders whose values are cumulative
 * boundaries: category i gets its slider's value minus the previous one, and the last category
 * gets 100 minus the last slider. SetupSliders clones a template slider and a legend label prefab
 * per color, and Refresh, GetValues and UpdateValues all use the same running-total arithmetic.
 * AsyncInit must run first because it records the slider container and hides the template.
 * SetupSliders must run before any other call, since the others use the arrays it builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Validator;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Assertions;
using Object = UnityEngine.Object;
using Slider = UnityEngine.UI.Slider;

namespace ZALRAZO.Unity.UI
{
    public class UIMultipleSliders : SimpleAsyncInitable
    {
        [SerializeField, Required] private Transform _legendParent;
        [SerializeField, Required] private GameObject _baseSlider;
        [SerializeField, Required] private GameObject _legendLabelPrefab;

        Transform _slidersContainer;
        /// <summary>
        /// One slider fewer than colors; the highlight popups have one per color, and the last
        /// comes from the background.
        /// </summary>
        Slider[] _instancedSliders;
        private IUIAdvancedHighlightInformation[] _instancedHighlightPopups;
        [SerializeField, Required] private Image _background;
        
        private string[] _labels;
        private ITextMeshProUGUI_Wrapper[] _legendLabels;

        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.UI_02;

        public override IEnumerator AsyncInit()
        {
            yield return null;

            // The template's parent holds the clones; the template itself stays inactive except
            // while cloning.
            _slidersContainer = _baseSlider.transform.parent;
            _baseSlider.SetActive(false);

            asyncInitDone = true;
        }

        public void SetupSliders(Dictionary<string, Color> elements)
        {
            // Dictionary Keys and Values enumerate in matching order, so each color stays paired
            // with its label.
            SetupSliders(elements.Values.ToArray(), elements.Keys.ToArray());
        }

        public void SetupSliders(Color[] colors, string[] labels)
        {
            try
            {
                Debug.LogFormat("Setup slider with {0} colors and {1} labels", colors.Length, labels.Length);
                _labels = labels;
                // Calling again destroys the previous sliders and legend labels before building
                // new ones.
                if (_instancedSliders != null)
                {
                    for (var i = 0; i < _instancedSliders.Length; i++)
                    {
                        Destroy(_instancedSliders[i].gameObject);
                    }

                    for (var i = 0; i < _legendLabels.Length; i++)
                    {
                        Destroy(_legendLabels[i].gameObject);
                    }
                }

                // Activated so the clones start active; deactivated again at the end, even if
                // setup throws.
                _baseSlider.SetActive(true);
                
                Debug.LogFormat("Colors = {0} => {1}", colors.Length, colors.Length - 2);
                _instancedSliders = new Slider[colors.Length - 1];
                _legendLabels = new ITextMeshProUGUI_Wrapper[colors.Length];
                _instancedHighlightPopups = new IUIAdvancedHighlightInformation[colors.Length];
                for (var i = colors.Length - 2; i > -1; i--)
                {
                    _instancedSliders[i] = Instantiate(_baseSlider).GetComponent<Slider>();
                    _instancedSliders[i].fillRect.GetComponent<Image>().color = colors[i];
                    _instancedSliders[i].transform.SetParentResetLocals(_slidersContainer);
                    (_instancedSliders[i].transform as RectTransform).anchoredPosition = Vector2.zero;
                    // A copy per iteration, because the for variable is shared across iterations
                    // and every listener would otherwise see its final value.
                    var lambdaIndex = i;
                    Debug.LogFormat("val = {0}", 100f * (i + 1) / colors.Length);
                    // Evenly spaced boundaries. For example, 4 colours give 25, 50 and 75.
                    _instancedSliders[i].value = 100f * (i + 1) / colors.Length;
                    _instancedSliders[i].onValueChanged.AddListener(f => OnSliderValueChanged(f, lambdaIndex));

                    _instancedHighlightPopups[i] = _instancedSliders[i].GetComponent<IUIAdvancedHighlightInformation>();
                }
                
                // The background stands for the last category, which has no slider of its own.
                _instancedHighlightPopups[colors.Length -1] = _background.GetComponent<IUIAdvancedHighlightInformation>();

                Debug.LogFormat("DONE");
                var lastSliderVal = 0.0f;
                Debug.LogFormat("Labels = {0} | Instanced = {1}", labels.Length, _instancedSliders.Length);
                // Shares come from the running total; e.g. 3 colors give boundaries 33.3 and 66.7,
                // so each share truncates to 33 and the shares can sum to less than 100.
                for (var i = 0; i < labels.Length; i++)
                {
                    _legendLabels[i] = Instantiate(_legendLabelPrefab).GetComponent<ITextMeshProUGUI_Wrapper>();
                    _legendLabels[i].transform.SetParentResetLocals(_legendParent);
                    (_legendLabels[i].transform as RectTransform).anchoredPosition = Vector2.zero;
                    _legendLabels[i].color = colors[i];
                    if (i < _instancedSliders.Length)
                    {
                        Debug.LogFormat("sliderVal = {0} | lastSliderVal = {1} | val2 = {2}", _instancedSliders[i].value, lastSliderVal, (int)(_instancedSliders[i].value - lastSliderVal));
                        _legendLabels[i].text = string.Format("{0} : {1}%", labels[i], (int) (_instancedSliders[i].value - lastSliderVal));
                        lastSliderVal = _instancedSliders[i].value;
                    }
                    else
                    {
                        Debug.LogFormat("lastSliderVal = {0} | val2 = {1}", labels[i], (int) (100f - lastSliderVal));
                        _legendLabels[i].text = string.Format("{0} : {1}%", labels[i], (int) (100f - lastSliderVal));
                    }
                    _instancedHighlightPopups[i].text = _legendLabels[i].text;
                }

                _background.color = colors[colors.Length - 1];
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            
            Debug.LogFormat("DONE2");
            _baseSlider.SetActive(false);
        }

        /// <summary>
        /// Turns per-label shares into cumulative boundaries without notifying, so the neighbour
        /// adjustment in OnSliderValueChanged does not run. A label missing from the dictionary
        /// leaves its slider unchanged and adds nothing to the total, and the last label's share is
        /// implied. A sum other than 100 is only logged.
        /// </summary>
        public void UpdateValues(Dictionary<string, int> labelledValues)
        {
            var sum = 0;
            foreach (var kvp in labelledValues)
            {
                sum += kvp.Value;
            }
            
            if (sum != 100)
                Debug.Log(sum);

            var lastSliderVal = 0.0f;
            for (var i = 0; i < _labels.Length - 1; i++)
            {
                if (labelledValues.ContainsKey(_labels[i]))
                {
                    var val = lastSliderVal + labelledValues[_labels[i]];
                    lastSliderVal = val;
                    _instancedSliders[i].SetValueWithoutNotify(val);
                }
            }

            Refresh();
        }

        /// <summary>
        /// Keeps the boundaries non-decreasing; e.g. with 25, 50, 75, moving the first to 60 lifts
        /// the second to 60, giving shares 60, 0, 15, 25, and moving the third to 40 snaps it back
        /// to 50.
        /// </summary>
        void OnSliderValueChanged(float value, int sliderIndex)
        {
            // Raise every following slider that is below the new value to that value.
            for (var i = sliderIndex + 1; i < _instancedSliders.Length; i++)
            {
                if (_instancedSliders[i].value < value)
                {
                    _instancedSliders[i].SetValueWithoutNotify(value);
                }
            }
            
            // If value is below the previous slider, set _instancedSliders[sliderIndex] to the previous slider's value
            if(sliderIndex > 0 && value - _instancedSliders[sliderIndex - 1].value < 0)
            {
                _instancedSliders[sliderIndex].SetValueWithoutNotify(_instancedSliders[sliderIndex - 1].value);
            }

            Refresh();
        }

        /// <summary>
        /// Rewrites every legend label and popup from the current slider values.
        /// </summary>
        void Refresh()
        {
            var lastSliderVal = 0.0f;
            for (var i = 0; i < _labels.Length; i++)
            {
                if (i < _instancedSliders.Length)
                {
                    _legendLabels[i].text = string.Format("{0} : {1}%", _labels[i],
                        (int) (_instancedSliders[i].value - lastSliderVal));
                    lastSliderVal = _instancedSliders[i].value;
                }
                else
                {
                    _legendLabels[i].text = string.Format("{0} : {1}%", _labels[i], (int) (100f - lastSliderVal));
                }

                _instancedHighlightPopups[i].text = _legendLabels[i].text;
            }
        }

        /// <summary>
        /// Each label is a key, so Add throws if two labels are equal.
        /// </summary>
        public Dictionary<string, int> GetValues()
        {
            var res = new Dictionary<string, int>(_labels.Length);
            var lastSliderVal = 0.0f;
            for (var i = 0; i < _labels.Length; i++)
            {
                int val;
                if (i < _instancedSliders.Length)
                {
                    val = (int) (_instancedSliders[i].value - lastSliderVal);
                    lastSliderVal = _instancedSliders[i].value;
                }
                else
                {
                    val = (int) (100f - lastSliderVal);
                }
                res.Add(_labels[i], val);
            }

            return res;
        }

        /// <summary>
        /// Resets to an equal split; e.g. 3 sliders make 4 categories and are set to 25, 50 and 75.
        /// </summary>
        public void OnClickReset()
        {
            var categoryCount = _instancedSliders.Length + 1;
            var sharedValue = 100f / categoryCount;

            var currentValue = sharedValue;
            for (var i = 0; i < categoryCount - 1; i++)
            {
                _instancedSliders[i].SetValueWithoutNotify(currentValue);
                currentValue += sharedValue;
            }
            
            Refresh();
        }
    }
}
