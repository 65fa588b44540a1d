/*
 * Tints a TextMeshPro wrapper with colors from a serialized ColorBlock on enter, exit, down and
 * up. Init must find the wrapper on this transform, because every handler uses it without a null
 * check. Enter and exit update the shared flags that pointer up reads.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.XR.UI
{
    public class UISubAdvancedTextMeshProEntity : UISubAdvancedEntityBase
    {
        [SerializeField]
        ColorBlock _colorBlock = ColorBlock.defaultColorBlock;

        public ColorBlock colorBlock { get { return _colorBlock; } }

        ITextMeshProUGUI_Wrapper _text;

        #region Init
        internal override void Init()
        {
            base.Init();

            _text = transform.GetComponent<ITextMeshProUGUI_Wrapper>();
        }
        #endregion //Init

        #region event handlers
        internal override void OnPointerEnter(PointerEventData ped)
        {
            _hasEntered = true;
            _hasExited = false;

            _text.color = _colorBlock.highlightedColor;
        }

        internal override void OnPointerExit(PointerEventData ped)
        {
            _hasEntered = false;
            _hasExited = true;

            _text.color = _colorBlock.normalColor;
        }

        internal override void OnMove(AxisEventData aed)
        { }

        /// <summary>
        /// Restores the highlighted color after a press only while the pointer is still over the
        /// text; after an exit, the normal color stays.
        /// </summary>
        internal override void OnPointerUp(PointerEventData ped)
        {
            if (!_hasExited)
            {
                _text.color = _colorBlock.highlightedColor;
            }
        }

        internal override void OnPointerDown(PointerEventData ped)
        {
            _text.color = _colorBlock.pressedColor;
        }

        internal override void OnPointerClick(PointerEventData ped)
        { }

        #endregion
    }
}
