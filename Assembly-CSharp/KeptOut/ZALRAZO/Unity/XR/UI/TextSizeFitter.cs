/*
 * Resizes and places a UI RectTransform so it fits the preferred size of a Text or text-mesh
 * wrapper on the same object. It adds its own four margins and, when a manual layout element is
 * present, the margins and layout type of that element's parent layout. The first Stretch call, or
 * the first after ForceResetCachedValues, looks up and caches the components. It also subscribes
 * to an enclosing input field's value changes so that typing runs Stretch again. When no layout
 * element manages the rect, it forces the pivot and anchors to one point. fixedWidth and
 * fixedHeight always report -1 and ignore writes.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.UI
{
    [RequireComponent(typeof(RectTransform))]
    // Since this does not compute the size of children, do not expect layout components managing it to work properly if it has children
    [DisallowMultipleComponent]
    public class TextSizeFitter : UIBehaviour, IUIStretch, IGameObject, IActivable
    {
        /// <summary>
        /// Read only while Stretch sets up its cache and only when there is no layout element;
        /// otherwise the pivot is forced to top-left (0, 1).
        /// </summary>
        [SerializeField]
        private bool _useCustomPivot;

        [SerializeField]
        private Vector2 _customPivot = new Vector2(0, 1);

        #region Implement IUIStretch

        /// <summary>
        /// The margins widen the fitted size when a parent layout exists; without one they only
        /// offset anchoredPosition from the pivot corner.
        /// </summary>
        [SerializeField]
        private float _leftMargin;
        public float leftMargin => _leftMargin;
        [SerializeField]
        private float _rightMargin;
        public float rightMargin => _rightMargin;
        [SerializeField]
        private float _topMargin;
        public float topMargin => _topMargin;
        [SerializeField]
        private float _bottomMargin;
        public float bottomMargin => _bottomMargin;
        [NonSerialized]
        private RectTransform m_Rect;
        public RectTransform rectTransform => m_Rect;

        /// <summary>
        /// When set, the width or height comes from the parent rect's size minus the margins
        /// instead of from the text's preferred size.
        /// </summary>
        [SerializeField]
        private bool _fitWidth;
        [SerializeField]
        private bool _fitHeight;

        /// <summary>
        /// When set and a layout element exists, the final size is also written into that element's
        /// fixedSize.
        /// </summary>
        [SerializeField]
        private bool _copyValuesToFixedSizes;
        #endregion
        #region Implement IActivable
        /// <summary>
        /// Maps straight onto the behaviour's enabled flag, so deactivating also stops Unity
        /// callbacks.
        /// </summary>
        public bool active
        {
            get => enabled;
            set => enabled = value;
        }

        #endregion

        #region Implement IGameObject
        Transform IGameObject.transform
        {
            get => this.transform;
        }
        GameObject IGameObject.gameObject
        {
            get => this.gameObject;
        }
        bool IGameObject.enabled
        {
            get => enabled;
            set => enabled = value;
        }
        #endregion

        private ITextMeshProUGUI_Wrapper _tmpro;
        private Text _text;
        private InputField _inputField;
        private ITextMeshProInputField_Wrapper _tmproInputField;
        private IUIManualLayoutElement _layoutElement;
        private IUIManualLayoutElement _parentLayoutElement;
        private RectTransform _parentRect;

        public bool useCustomPivot { get => _useCustomPivot; set => _useCustomPivot = value; }
        public Vector2 customPivot { get => _customPivot; set => _customPivot = value; }

        #region Implement IUIStretch
        /// <summary>
        /// Both fixed sizes always read -1 and the setters discard values, so callers cannot store
        /// a fixed size here.
        /// </summary>
        public float fixedWidth { get => -1; set { } }
        public float fixedHeight { get => -1; set { } }
        /// <summary>
        /// Drops every cached reference so the next Stretch looks the components up again and
        /// reapplies the pivot and anchors.
        /// </summary>
        public void ForceResetCachedValues()
        {
            m_Rect = null;
            _parentRect = null;
            _tmpro = null;
            _text = null;
            _text = null;
            _layoutElement = null;
            _parentLayoutElement = null;
            _inputField = null;
            _tmproInputField = null;
        }
        #endregion

        /// <summary>
        /// The text argument is ignored; any change in the input field makes the rect fit the new
        /// content.
        /// </summary>
        private void OnValueChanged(string text)
        {
            Stretch();
        }

        /// <summary>
        /// Computes a size from the text's preferred size and the margins, applies it, and then
        /// positions the rect when no parent layout drives it.
        /// </summary>
        public void Stretch()
        {
            // m_Rect doubles as the "initialized" flag, so this lookup block runs once per cache
            // reset.
            if (m_Rect == null)
            {
                m_Rect = this.transform as RectTransform;
                _tmpro = GetComponent<ITextMeshProUGUI_Wrapper>();
                // GetComponentInParent searches this object and its ancestors, so an input field
                // on this object or above it is found.
                _inputField = GetComponentInParent<InputField>();
                if (_inputField != null)
                {
                    _inputField.onValueChanged.AddListener(OnValueChanged);
                }
                _tmproInputField = GetComponentInParent<ITextMeshProInputField_Wrapper>();
                if (_tmproInputField != null)
                {
                    _tmproInputField.onValueChanged.AddListener(OnValueChanged);
                }
                _text = GetComponent<Text>();
                _layoutElement = GetComponent<IUIManualLayoutElement>();
                _parentRect = this.transform.parent as RectTransform;
                if (_parentRect != null)
                {
                    _parentLayoutElement = _parentRect.GetComponent<IUIManualLayoutElement>();
                }
                // Pivot and anchors are only forced when no layout element is present to place the
                // rect.
                if (_layoutElement == null)
                {
                    // if not layout fitter and we apply another pivot
                    if (_useCustomPivot)
                    {
                        m_Rect.pivot = _customPivot;
                        m_Rect.anchorMin = _customPivot;
                        m_Rect.anchorMax = _customPivot;
                    }
                    else
                    {
                        // Collapsing the anchors to the top-left corner makes sizeDelta equal the
                        // rect's size and measures anchoredPosition from the parent's top-left.
                        m_Rect.pivot = new Vector2(0, 1);
                        m_Rect.anchorMin = new Vector2(0, 1);
                        m_Rect.anchorMax = new Vector2(0, 1);
                    }
                }
            }
            // Picks up a new parent after reparenting, but only once a parent has already been
            // cached.
            if (_parentRect != null && _parentRect.transform != this.transform.parent)
            {
                _parentRect = this.transform.parent as RectTransform;
            }

            // Vector3.zero converts implicitly to Vector2.zero.
            Vector2 preferredSize = Vector3.zero;
            // A legacy Text takes precedence when both text components exist.
            if (_text != null)
            {
                preferredSize = new Vector2(_text.preferredWidth, _text.preferredHeight);
            }
            else if (_tmpro != null)
            {
                preferredSize = new Vector2(_tmpro.preferredWidth, _tmpro.preferredHeight);
            }

            IUIManualLayout parentLayout = null;
            if (_layoutElement != null)
            {
                parentLayout = _layoutElement.parentLayout;
            }

            // A zero preferred size, for example with no text component, skips resizing but still
            // runs the positioning below.
            if (preferredSize != Vector2.zero)
            {
                // verticalDiff is negative so that subtracting it adds height. With top 5 and
                // bottom 5, verticalDiff is -10, and a text height of 20 becomes 20 - (-10) = 30.
                float horizontalDiff = rightMargin + leftMargin;
                float verticalDiff = -(bottomMargin + topMargin);
                if (parentLayout != null)
                {
                    horizontalDiff += parentLayout.rightMargin + parentLayout.leftMargin;
                    verticalDiff -= parentLayout.bottomMargin + parentLayout.topMargin;
                }

                // Without a parent layout the size stays the raw preferred size, and the margins
                // only shift the position further down.
                if (parentLayout != null)
                {
                    // In an inline layout, a flexible width of at least 1 keeps the current width,
                    // and only the height may follow the text.
                    if (parentLayout.layoutType == LayoutType.Inline)
                    {
                        if (_layoutElement.flexibleSize.x >= 1)
                        {
                            // The text plus margins overflow the current width. For example, with
                            // a width of 100, a text width of 120 and margins of 10, 130 > 100.
                            // The width is kept, the text height is used, and the parent rect is
                            // given the same height.
                            if (preferredSize.x + horizontalDiff > m_Rect.sizeDelta.x)
                            {
                                preferredSize = new Vector2(m_Rect.sizeDelta.x, preferredSize.y);
                                _parentRect.sizeDelta = new Vector2(_parentRect.sizeDelta.x, preferredSize.y);
                            }
                            else if (_parentLayoutElement != null && _parentLayoutElement.fixedSize.y > preferredSize.y)
                            {
                                // A parent with a taller fixed height wins over the text height,
                                // and the width stays as it is.
                                preferredSize.y = _parentLayoutElement.fixedSize.y;
                                preferredSize.x = m_Rect.sizeDelta.x;
                            }
                            else
                            {
                                // Otherwise the current size is kept unchanged.
                                preferredSize = m_Rect.sizeDelta;
                            }
                        }
                        else
                        {
                            // For a non-flexible inline element the width grows to the text plus
                            // margins. The height does the same unless _fitHeight keeps the
                            // current height for the override below.
                            if (!_fitHeight)
                            {
                                preferredSize = new Vector2(preferredSize.x + horizontalDiff, preferredSize.y - verticalDiff);
                            }
                            else
                            {
                                preferredSize = new Vector2(preferredSize.x + horizontalDiff, m_Rect.sizeDelta.y);
                            }
                        }
                    }
                    else
                    {
                        // In other layout types the width is kept when _fitWidth is set, so the
                        // parent-based override below can replace it.
                        if (!_fitWidth)
                        {
                            preferredSize = new Vector2(preferredSize.x + horizontalDiff, preferredSize.y - verticalDiff);
                        }
                        else
                        {
                            preferredSize = new Vector2(m_Rect.sizeDelta.x, preferredSize.y - verticalDiff);
                        }
                    }
                }

                // Fitting overrides use the parent rect's size. For a parent 300 wide with left
                // and right margins of 10, the width is 300 - 20 = 280. For a parent 200 high with
                // top and bottom margins of 5, the height is 200 + (-10) = 190.
                if (_fitWidth || _fitHeight)
                {
                    preferredSize = new Vector2(_fitWidth ? _parentRect.sizeDelta.x - horizontalDiff : preferredSize.x,
                                                _fitHeight ? _parentRect.sizeDelta.y + verticalDiff : preferredSize.y);
                }

                m_Rect.sizeDelta = preferredSize;
                if (_copyValuesToFixedSizes && _layoutElement != null)
                {
                    _layoutElement.fixedSize = preferredSize;
                }
            }

            // Positioning only happens without a parent layout. The offset is taken from whichever
            // corner the pivot marks. The default top-left gives (left, -top); a pivot of (1, 0)
            // with right 4 and bottom 6 gives (-4, 6).
            if (parentLayout == null)
            {
                float xOffset = _leftMargin;
                float yOffset = -_topMargin;
                if (Mathf.Approximately(m_Rect.pivot.x, 1f))
                {
                    xOffset = -_rightMargin;
                }
                if (Mathf.Approximately(m_Rect.pivot.y, 0f))
                {
                    yOffset = _bottomMargin;
                }
                m_Rect.anchoredPosition = new Vector2(xOffset, yOffset);
            }
        }
    }
}
