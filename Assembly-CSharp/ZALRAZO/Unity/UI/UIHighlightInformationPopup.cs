/*
 * Shows a text popup next to a cursor position and hides it again. Init must run first: it caches
 * the text wrapper, the manual layout, the RectTransform and the Canvas, then hides the popup, and
 * Hide does nothing until the wrapper has been found. Show sets the text and starts a coroutine
 * that shows the canvas, rebuilds the layout, waits one frame, can move the popup under
 * parentCanvas, rebuilds again and places it; UpdatePosition can then follow the cursor on its
 * own.
 */
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Utils;

namespace ZALRAZO.Unity.UI
{
    /// <summary>
    /// The Helper Popup
    /// </summary>
    public class UIHighlightInformationPopup : MonoBehaviour, IGameObject
    {
        #region Fields

        [SerializeField]
        [Required]
        private Transform _textTransform;

        private ITextMeshProUGUI_Wrapper _text;
        [SerializeField]
        private bool _isCollaborative = true;
        private Canvas _canvas;
        private IUIManualLayout _manualLayout;
        private RectTransform _rect;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Must be set before Show or UpdatePosition, since both read its transform.
        /// </summary>
        public Canvas parentCanvas { get; set; }

        #endregion // Properties

        #region Methods

        public void Init()
        {
            _text = _textTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            _manualLayout = GetComponent<IUIManualLayout>();
            _rect = transform as RectTransform;
            _canvas = GetComponent<Canvas>();

            // Hide popup at startup
            Hide();
        }

        public void UpdateText(string text)
        {
            if (_text != null && !string.IsNullOrEmpty(text))
            {
                // Turns the two-character sequence backslash-n into a real line break; the width
                // is then set to zero while the height is kept.
                _text.text = text.Replace("\\n", "\n");
                _rect.sizeDelta = new Vector2(0, _rect.sizeDelta.y);
            }
        }

        public void Show(Vector2 cursorScreenPosition, string text)
        {
            if (_text != null && !string.IsNullOrEmpty(text))
            {
                _text.text = text.Replace("\\n", "\n");
                _rect.sizeDelta = new Vector2(0, _rect.sizeDelta.y);
                StartCoroutine(ShowCoroutine(cursorScreenPosition));
            }
        }

        private System.Collections.IEnumerator ShowCoroutine(Vector2 cursorScreenPosition)
        {
            _canvas.ShowElement();
            _manualLayout.Rebuild();

            // Waiting one frame lets the first rebuild take effect before the popup is moved and
            // placed.
            yield return null;

            if (!_isCollaborative)
            {
                if (NotifyManager.isActiveUserAssigned)
                {
                    // Anchors to the top-left corner when an active user is assigned, and to the
                    // bottom-left corner otherwise.
                    _rect.anchorMin = Vector2.up;
                    _rect.anchorMax = Vector2.up;
                }
                else
                {
                    _rect.anchorMin = Vector2.zero;
                    _rect.anchorMax = Vector2.zero;
                }
                transform.SetParentResetLocals(parentCanvas.transform);
            }
            _manualLayout.Rebuild();

            UpdatePosition(cursorScreenPosition);

            // Moving the popup to the last sibling draws it above the other children of its
            // parent.
            transform.SetAsLastSibling();
        }

        public void UpdatePosition(Vector2 cursorScreenPosition)
        {
            if (_isCollaborative)
            {
                // The popup is raised by its own height plus 3 above the cursor; the
                // non-collaborative case below uses a 12-unit offset on both axes.
                transform.localPosition = new Vector3(cursorScreenPosition.x, cursorScreenPosition.y + 3 + _rect.sizeDelta.y, 0);
            }
            else
            {
                _rect.anchoredPosition = new Vector2(cursorScreenPosition.x + 12, cursorScreenPosition.y + 12 + _rect.sizeDelta.y);
            }
            var parentSizeDelta = (parentCanvas.transform as RectTransform).sizeDelta;

            // Example: at x 900 with width 200 in a parent 1000 wide, the right edge 1100
            // overflows, so x becomes 700.
            if (_rect.anchoredPosition.x + _rect.sizeDelta.x > parentSizeDelta.x)
            {
                _rect.anchoredPosition = new Vector2(_rect.anchoredPosition.x - _rect.sizeDelta.x, _rect.anchoredPosition.y);
            }
        }

        public void Hide()
        {
            if (_text != null)
            {
                _canvas.HideElement();
            }
        }
        #endregion // Methods
    }
}
