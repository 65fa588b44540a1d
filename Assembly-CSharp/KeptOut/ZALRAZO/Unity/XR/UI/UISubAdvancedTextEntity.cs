/*
 * Tints the text on the same object with colors from a serialized ColorBlock as pointer events
 * arrive. Init looks up both a legacy Text and a TextMeshPro wrapper; each handler uses Text if
 * there is one, otherwise the wrapper, and changes nothing if neither exists. Enter and exit set
 * the shared _hasEntered and _hasExited flags that pointer up reads.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
namespace ZALRAZO.Unity.XR.UI
{
    public class UISubAdvancedTextEntity : UISubAdvancedEntityBase
    {
        [SerializeField]
        ColorBlock _colorBlock = ColorBlock.defaultColorBlock;

        Text _text;
        ITextMeshProUGUI_Wrapper _tmp;

        #region Init
        internal override void Init()
        {
            base.Init();
            _text = GetComponent<Text>();
            _tmp = GetComponent<ITextMeshProUGUI_Wrapper>();
        }
        #endregion //Init

        #region event handlers
        internal override void OnPointerEnter(PointerEventData ped)
        {
            _hasEntered = true;
            _hasExited = false;

            // Text wins when both components are present, so the wrapper is never tinted in that
            // case.
            if (_text != null)
                _text.color = _colorBlock.highlightedColor;
            else if (_tmp != null)
                (_tmp).color = _colorBlock.highlightedColor;
        }

        internal override void OnPointerExit(PointerEventData ped)
        {
            _hasEntered = false;
            _hasExited = true;

            if (_text != null)
                _text.color = _colorBlock.normalColor;
            else if (_tmp != null)
                _tmp.color = _colorBlock.normalColor;
        }

        internal override void OnMove(AxisEventData aed)
        { }

        /// <summary>
        /// Returns to the highlighted color only if the pointer has not left since entering;
        /// otherwise the normal color set on exit stays.
        /// </summary>
        internal override void OnPointerUp(PointerEventData ped)
        {
            if (!_hasExited)
            {
                if (_text != null)
                    _text.color = _colorBlock.highlightedColor;
                else if (_tmp != null)
                    _tmp.color = _colorBlock.highlightedColor;
            }
        }

        internal override void OnPointerDown(PointerEventData ped)
        {
            if (_text != null)
                _text.color = _colorBlock.pressedColor;
            else if (_tmp != null)
                _tmp.color = _colorBlock.pressedColor;
        }

        internal override void OnPointerClick(PointerEventData ped)
        { }

        #endregion
    }
}
