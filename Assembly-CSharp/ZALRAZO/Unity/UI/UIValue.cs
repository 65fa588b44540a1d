/*
 * Shows a float as text in a child Text or TextMeshPro wrapper, scaled by factor and formatted
 * with format. Clicking it opens a UIMessage dialog that edits the first Slider found under the
 * parent. The dialog shows the limits and current text in scaled units, clamps typed values to
 * those limits, and divides them by factor before writing to the slider. FindText supplies the
 * dialog caption by looking for a label placed before the slider among its siblings, then among
 * its ancestors' siblings.
 */
using ZALRAZO.Core.Unity;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Debug = UnityEngine.Debug;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Events;
using ZALRAZO.Unity;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.UI
{
    public class UIValue : CoreMonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IDragHandler
    {
        /// <summary>
        /// The display equals value × factor; with factor 100 and format "0.00", 0.5 shows as
        /// "50.00".
        /// </summary>
        public float factor = 1f;
        public string format = "0.00";

        /// <summary>
        /// Set after the first lookup even if nothing was found, so components added later are not
        /// picked up.
        /// </summary>
        private bool _componentsAssigned;
        private Text _textComponent;
        private ITextMeshProUGUI_Wrapper _tmproTextComponent;

        /// <summary>
        /// Reads come from the Text component first and return an empty string when neither
        /// component exists; writes go to both components when both exist.
        /// </summary>
        public string text
        {
            get
            {
                AssignComponents();

                if (_textComponent != null)
                {
                    return _textComponent.text;
                }

                if (_tmproTextComponent == null)
                {
                    return string.Empty;
                }

                return _tmproTextComponent.text;

            }
            set
            {
                AssignComponents();

                if (_textComponent != null)
                {
                    _textComponent.text = value;
                }

                if (_tmproTextComponent != null)
                {
                    _tmproTextComponent.text = value;
                }
            }

        }

        public float value
        {
            set
            {
                ValueToText(value);
            }
        }

        private void AssignComponents()
        {
            if (!_componentsAssigned)
            {
                _textComponent = transform.GetComponentInChildren<Text>(true);
                _tmproTextComponent =  transform.GetComponentInChildren<ITextMeshProUGUI_Wrapper>(true);
                
                _componentsAssigned = true;
            }
        }

        public void ValueToText(float value)
        {
            // Scales, then formats with the current culture's ToString; for example 0.123 with
            // factor 1 gives "0.12".
            value *= this.factor;
            this.text = value.ToString(this.format);
        }

        /// <summary>
        /// Walks siblings in order up to the given transform and returns the first Text or TMP text
        /// found; if none is found or the text is empty, it repeats from the parent, ending with an
        /// empty string once no parent remains.
        /// </summary>
        private string FindText(RectTransform rectTransform)
        {
            string result = string.Empty;
            if (rectTransform != null && rectTransform.parent)
            {
                RectTransform parent = rectTransform.parent.GetComponent<RectTransform>();

                if (parent)
                {
                    foreach (RectTransform child in parent)
                    {
                        // Only siblings placed before the target count as its label.
                        if (child.GetSiblingIndex() >= rectTransform.GetSiblingIndex())
                        {
                            break;
                        }

                        Text text = child.GetComponent<Text>();
                        if (text != null)
                        {
                            result = text.text;
                            break;
                        }

                        ITextMeshProUGUI_Wrapper tmProText = child.GetComponent<ITextMeshProUGUI_Wrapper>();
                        if (tmProText != null)
                        {
                            result = tmProText.text;
                            break;
                        }
                    }
                }

                if (string.IsNullOrEmpty(result))
                {
                    result = FindText(parent);
                }
            }

            return result;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Searches from the parent, so the slider may be a sibling of this object or sit
            // deeper.
            Slider slider = this.transform.parent.GetComponentInChildren<Slider>(true);
            if (slider)
            {
                StartCoroutine(ShowUIMessage(slider));
            }
        }

        private IEnumerator ShowUIMessage(Slider slider)
        {
            // Limits are in display units: a slider range of 0 to 1 with factor 100 gives min 0
            // and max 100.
            float min = slider.minValue * this.factor;
            float max = slider.maxValue * this.factor;
            string message = $"Saisir une nouvelle valeur: [min = {min}, max = {max}]";
            string caption = FindText(slider.GetComponent<RectTransform>());

            UIInput input = null;
            // The dialog is built across frames, yielding once between additions, then rebuilt at
            // the end.
            UIMessage.Show(message, "", true, false);
            yield return null;
            // The change handler keeps a reference to the field and replaces out-of-range entries
            // with the nearest limit; text that does not parse is left as typed.
            UIMessage.AddInput(caption, null, delegate(object sender, string value) {
                if (sender is UIInput)
                {
                    input = (sender as UIInput);
                    if (float.TryParse(value, out float result))
                    {
                        if (result < min)
                        {
                            input.field.text = min.ToString();
                        }
                        else if (result > max)
                        {
                            input.field.text = max.ToString();
                        }
                    }
                }
            }, this.text, InputField.ContentType.DecimalNumber);
            UIMessage.AddSpace(10);
            yield return null;
            UIMessage.AddButton("OK", delegate(object obj) {

                // input is only assigned inside the change handler, so confirming without an edit
                // leaves the slider untouched; a valid entry is divided back, for example 50 with
                // factor 100 sets 0.5.
                if (input && float.TryParse(input.field.text, out float result))
                {
                    slider.value = result / this.factor;
                }

                UIMessage.HideUIMessage();
            }, UIMessage.validateColor);
            yield return null;
            UIMessage.AddButton("Annuler", delegate(object o) {
                UIMessage.HideUIMessage();
            }, UIMessage.cancelColor);
            yield return UIMessage.RebuildCoroutine();
        }

        public void OnPointerDown(PointerEventData eventData) { }

        public void OnPointerUp(PointerEventData eventData) { }

        public void OnDrag(PointerEventData eventData) { }
    }
}
