/*
 * Splits 100 percent among N labelled, coloured parts using N-1 cloned sliders whose values are
 * cumulative boundaries. Each part's share is its slider minus the previous one; the last part,
 * drawn in the background colour, is 100 minus the last slider. AsyncInit records the template
 * slider's parent and hides the template, and it must run before SetupSliders. SetupSliders fills
 * _labels, _instancedSliders and _legendLabels, which UpdateValues, GetValues, OnClickReset and
 * Refresh all index by position. Dragging a slider pushes later sliders up and stops at the
 * previous one, so boundaries never decrease. Legend text is copied into each part's highlight
 * popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using ZALRAZO.Unity.Validator;

using UnityEngine;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;

namespace ZALRAZO.Unity.XR.UI
{
    public class UIMultipleSliders : MonoBehaviour, IAsyncInitable
    {
        [SerializeField]
        [Required]
        private Transform _legendParent;

        [SerializeField]
        [Required]
        private GameObject _baseSlider;

        [SerializeField]
        [Required]
        private GameObject _legendLabelPrefab;

        /// <summary>
        /// The template's parent; every cloned slider is reparented here.
        /// </summary>
        private Transform _slidersContainer;
        /// <summary>
        /// One slider per colour except the last, ordered by colour index; slider i is the upper
        /// boundary of part i.
        /// </summary>
        private Slider[] _instancedSliders;
        /// <summary>
        /// One per colour; the last entry belongs to the background, which stands for the final
        /// part.
        /// </summary>
        private ZALRAZO.Unity.UI.IUIAdvancedHighlightInformation[] _instancedHighlightPopups;

        [SerializeField]
        [Required]
        private Image _background;
        /// <summary>
        /// Same order as the colours, so label i, colour i and slider i describe the same part.
        /// </summary>
        private string[] _labels;
        private ITextMeshProUGUI_Wrapper[] _legendLabels;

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

            _slidersContainer = _baseSlider.transform.parent;

            _baseSlider.SetActive(false);
            asyncInitDone = true;
        }

        public void SetupSliders(Dictionary<string, Color> elements)
        {
            // A dictionary's Keys and Values enumerate in matching order, so each colour stays
            // paired with its label.
            SetupSliders(elements.Values.ToArray(), elements.Keys.ToArray());
        }

        /// <summary>
        /// Setup sliders and legend text. The number of sliders will be equal to the number of elements in 'colors' minus 1.
        /// The reason is that there will be no slider for the last element since it will always be 100% since it's
        /// the "max" value in the container.
        /// </summary>
        /// <param name="colors"></param>
        /// <param name="labels"></param>
        public void SetupSliders(Color[] colors, string[] labels)
        {
            try
            {
                Debug.LogFormat("Setup slider with {0} colors and {1} labels",
                    colors.Length,
                    labels.Length);

                _labels = labels;

                // Calling SetupSliders again destroys the previous clones and legend labels before
                // building new ones.
                if (_instancedSliders != null)
                {
                    for (int i = 0; i < _instancedSliders.Length; i++)
                    {
                        Destroy(_instancedSliders[i].gameObject);
                    }

                    for (int i = 0; i < _legendLabels.Length; i++)
                    {
                        Destroy(_legendLabels[i].gameObject);
                    }
                }

                // Instantiate copies the active state, so the template is briefly activated to
                // make the clones active; it is hidden again after the try block, even when setup
                // throws.
                _baseSlider.SetActive(true);

                Debug.LogFormat("Colors = {0} => {1}",
                    colors.Length, colors.Length - 2);


                // Example: 4 colours give 3 sliders, 4 legend labels and 4 popups.
                _instancedSliders = new Slider[colors.Length - 1];
                _legendLabels = new ITextMeshProUGUI_Wrapper[colors.Length];
                _instancedHighlightPopups = new ZALRAZO.Unity.UI.IUIAdvancedHighlightInformation[colors.Length];

                for (int i = colors.Length - 2; i > -1; i--)
                {
                    _instancedSliders[i] = Instantiate(_baseSlider).GetComponent<Slider>();

                    _instancedSliders[i].fillRect.GetComponent<Image>().color = colors[i];
                    _instancedSliders[i].transform.SetParentResetLocals(_slidersContainer);
                    (_instancedSliders[i].transform as RectTransform).anchoredPosition = Vector2.zero;

                    // Copied per iteration so each listener reports its own slider's index.
                    int index = i;
                    Debug.LogFormat("val = {0}",
                        (float)(i + 1) / colors.Length);

                    // Starting totals are even steps of 100, e.g. 4 colors give 25, 50, 75.
                    _instancedSliders[i].value = 100f * (i + 1) / colors.Length;
                    _instancedSliders[i].onValueChanged.AddListener(f => { OnSliderValueChanged(f, index); });

                    _instancedHighlightPopups[i] = _instancedSliders[i].GetComponent<ZALRAZO.Unity.UI.IUIAdvancedHighlightInformation>();
                }

                // The background's popup is the one shown for the final part, which has no slider.
                _instancedHighlightPopups[colors.Length - 1] = _background.GetComponent<ZALRAZO.Unity.UI.IUIAdvancedHighlightInformation>();

                Debug.LogFormat("DONE");

                float lastSliderVal = 0;

                Debug.LogFormat("Labels = {0} | Instanced = {1}",
                    labels.Length, _instancedSliders.Length);

                // Legend labels use colours[i], so there must be no more labels than colours; more
                // would throw an IndexOutOfRangeException, which the catch logs, leaving setup
                // half done.
                for (int i = 0; i < labels.Length; i++)
                {
                    _legendLabels[i] = Instantiate(_legendLabelPrefab).GetComponent<ITextMeshProUGUI_Wrapper>();
                    _legendLabels[i].transform.SetParentResetLocals(_legendParent);
                    (_legendLabels[i].transform as RectTransform).anchoredPosition = Vector2.zero;
                    _legendLabels[i].color = colors[i];

                    if (i < _instancedSliders.Length)
                    {
                        Debug.LogFormat("sliderVal = {0} | lastSliderVal = {1} | val2 = {2}",
                            _instancedSliders[i].value,
                            lastSliderVal,
                            (int)(_instancedSliders[i].value - lastSliderVal)
                        );
                        // Example with boundaries 25, 50, 75: the parts read 25, 25 and 25, and
                        // the last reads 100 - 75 = 25; the int cast truncates fractions.
                        _legendLabels[i].text = $"{labels[i]} : {(int)(_instancedSliders[i].value - lastSliderVal)}%";
                        lastSliderVal = _instancedSliders[i].value;
                    }
                    else
                    {
                        Debug.LogFormat("lastSliderVal = {0} | val2 = {1}",
                            labels[i],
                            (int)(1 - lastSliderVal)
                        );
                        _legendLabels[i].text = $"{labels[i]} : {(int)(100 - lastSliderVal)}%";
                    }

                    _instancedHighlightPopups[i].text = _legendLabels[i].text;
                }

                _background.color = colors[colors.Length - 1];
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            Debug.LogFormat("DONE2");

            _baseSlider.SetActive(false);
        }

        /// <summary>
        /// Takes per-label percentages and turns them into cumulative slider boundaries; a total
        /// other than 100 is only logged.
        /// </summary>
        public void UpdateValues(Dictionary<string, int> labelledValues)
        {
            int totalPercentages = 0;

            // Sanity check
            foreach (var kvp in labelledValues)
            {
                totalPercentages += kvp.Value;
            }

            if (totalPercentages != 100)
            {
                Debug.Log(totalPercentages);
            }

            float currentTotalValue = 0;
            // The last label has no slider, so its share is whatever remains. Example: A 20, B 30,
            // C 50 set the sliders to 20 and 50, and C reads 50. A label missing from the
            // dictionary keeps its slider's old value and does not advance the running total.
            for (int i = 0; i < _labels.Length - 1; i++)
            {
                if (labelledValues.ContainsKey(_labels[i]))
                {
                    var newValue = currentTotalValue + labelledValues[_labels[i]];

                    currentTotalValue = newValue;

                    // Set without notification so OnSliderValueChanged does not clamp while values
                    // are only partly written; Refresh then redraws once.
                    _instancedSliders[i].SetValueWithoutNotify(newValue);
                }
            }

            Refresh();
        }

        /// <summary>
        /// Keeps boundaries in order. Example: sliders at 25, 50 and 75, with slider 0 dragged to
        /// 60, move slider 1 up to 60, and slider 2 stays at 75. If slider 2 is dragged to 40 while
        /// slider 1 is at 50, it is set back to 50.
        /// </summary>
        private void OnSliderValueChanged(float value, int sliderIndex)
        {
            for (int i = sliderIndex + 1; i < _instancedSliders.Length; i++)
            {
                if (_instancedSliders[i].value < value)
                {
                    _instancedSliders[i].SetValueWithoutNotify(value);
                }
            }

            // Only the immediate predecessor is checked; later sliders were already pushed up
            // above.
            if (sliderIndex > 0 && value - _instancedSliders[sliderIndex - 1].value < 0)
            {
                _instancedSliders[sliderIndex].SetValueWithoutNotify(_instancedSliders[sliderIndex - 1].value);
            }

            Refresh();
        }

        /// <summary>
        /// Rebuilds legend and popup text from the current boundaries, the same way SetupSliders
        /// does.
        /// </summary>
        private void Refresh()
        {
            float lastVal = 0;

            for (int i = 0; i < _labels.Length; i++)
            {
                if (i < _instancedSliders.Length)
                {
                    _legendLabels[i].text = $"{_labels[i]} : {(int)(_instancedSliders[i].value - lastVal)}%";
                    lastVal = _instancedSliders[i].value;
                }
                else
                {
                    _legendLabels[i].text = $"{_labels[i]} : {(int)(100 - lastVal)}%";
                }

                _instancedHighlightPopups[i].text = _legendLabels[i].text;
            }
        }

        /// <summary>
        /// Shares are truncated, e.g. boundaries 33.3 and 66.6 give 33, 33 and 33, a sum of 99.
        /// Duplicate labels make Add throw.
        /// </summary>
        public Dictionary<string, int> GetValues()
        {
            var labelledValues = new Dictionary<string, int>(_labels.Length);

            float lastVal = 0;

            for (int i = 0; i < _labels.Length; i++)
            {
                int newVal;

                if (i < _instancedSliders.Length)
                {
                    newVal = (int)(_instancedSliders[i].value - lastVal);
                    lastVal = _instancedSliders[i].value;
                }
                else
                {
                    newVal = (int)(100 - lastVal);
                }

                labelledValues.Add(_labels[i], newVal);
            }

            return labelledValues;
        }

        /// <summary>
        /// Spreads the parts evenly: 3 sliders mean 4 parts, a step of 25, and boundaries 25, 50
        /// and 75.
        /// </summary>
        public void OnClickReset()
        {
            int totalItems = _instancedSliders.Length + 1;
            float step = 100f / totalItems;
            float currentTotalPerc = step;

            for (int i = 0; i < totalItems - 1; i++)
            {
                _instancedSliders[i].SetValueWithoutNotify(currentTotalPerc);

                currentTotalPerc += step;
            }

            Refresh();
        }
    }
}
