/*
 * Sizes a text element's RectTransform from the preferred size of its legacy Text or TextMeshPro
 * wrapper, adding margins and following the rules of the parent manual layout when there is one.
 * Stretch runs at most once per frame. On first use it resolves and caches the sibling and parent
 * components and hooks itself to a parent input field, so typing runs it again. Without a parent
 * layout it also places the rect at the margins from its pivot corner. ForceResetCachedValues
 * makes the next Stretch resolve everything again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZALRAZO.Unity;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Unity.UI.Interfaces;
using ZALRAZO.Core.Extensions;

namespace ZALRAZO.Unity.XR.UI
{
    [RequireComponent(typeof(RectTransform)), DisallowMultipleComponent]
    public class TextSizeFitter : UIBehaviour, IUIStretch
    {
        [SerializeField]
        private bool _useCustomPivot = false;
        [SerializeField]
        private Vector2 _customPivot = new Vector2(0.0f, 1.0f);
        [SerializeField]
        private float _leftMargin = 0.0f;
        [SerializeField]
        private float _rightMargin = 0.0f;
        [SerializeField]
        private float _topMargin = 0.0f;
        [SerializeField]
        private float _bottomMargin = 0.0f;
        /// <summary>
        /// These two flags make the rect fill the parent's width or height minus margins instead of
        /// following the text.
        /// </summary>
        [SerializeField]
        private bool _fitWidth = false;
        [SerializeField]
        private bool _fitHeight = false;
        /// <summary>
        /// Also writes the computed size into the layout element's fixed size.
        /// </summary>
        [SerializeField]
        private bool _copyValuesToFixedSizes = false;

        private ITextMeshProUGUI_Wrapper _tmpro;
        private Text _text;

        private InputField _inputField;
        private ITextMeshProInputField_Wrapper _tmproInputField;

        private IUIManualLayoutElement _layoutElement = null;
        private IUIManualLayoutElement _parentLayoutElement = null;

        public RectTransform rectTransform
        {
            get; private set;
        }

        private RectTransform _parentRect;

        public bool active
        {
            get => enabled;
            set => enabled = value;
        }

        public bool useCustomPivot
        {
            get => _useCustomPivot;
            set => _useCustomPivot = value;
        }

        public Vector2 customPivot
        {
            get => _customPivot;
            set => _customPivot = value;
        }

        public float leftMargin => _leftMargin;
        public float rightMargin => _rightMargin;
        public float topMargin => _topMargin;
        public float bottomMargin => _bottomMargin;

        /// <summary>
        /// Reports -1 and ignores assignment; the size comes from the text, not from a fixed value.
        /// </summary>
        public float fixedWidth
        {
            get => -1f;
            set { /* do nothing */ }
        }

        public float fixedHeight
        {
            get => -1f;
            set { /* do nothing */ }
        }

        /// <summary>
        /// Drops every cached reference, so the next Stretch looks the components up again and,
        /// when there is no layout element, re-applies the pivot setup.
        /// </summary>
        public void ForceResetCachedValues()
        {
            rectTransform = null;
            _parentRect = null;

            _tmpro = null;
            _text = null;
            _text = null;

            _layoutElement = null;
            _parentLayoutElement = null;

            _inputField = null;
            _tmproInputField = null;
        }

        private void OnValueChanged(string text) => Stretch();

        /// <summary>
        /// Frame of the last Stretch; further calls in the same frame return at once, which also
        /// absorbs repeated input field notifications.
        /// </summary>
        private int _lastRebuildFrame = -1;

        public void Stretch()
        {
            if(_lastRebuildFrame != Time.frameCount)
            {
                _lastRebuildFrame = Time.frameCount;

                // For an object without a parent, _parentRect stays null, so this lookup runs
                // again on each call.
                if (rectTransform.IsNull() || _parentRect.IsNull())
                {
                    rectTransform = transform as RectTransform;

                    _tmpro = GetComponent<ITextMeshProUGUI_Wrapper>();
                    _text = GetComponent<Text>();

                    if (transform.parent != null && transform.parent.TryGetComponent<InputField>(out _inputField))
                    {
                        _inputField.onValueChanged.AddListener(OnValueChanged);
                    }

                    if (transform.parent != null && transform.parent.TryGetComponent<ITextMeshProInputField_Wrapper>(out _tmproInputField))
                    {
                        _tmproInputField.onValueChanged.AddListener(OnValueChanged);
                    }

                    _layoutElement = GetComponent<IUIManualLayoutElement>();
                    _parentRect = transform.parent as RectTransform;

                    if(_parentRect.IsNotNull())
                    {
                        _parentLayoutElement = _parentRect.GetComponent<IUIManualLayoutElement>();
                    }

                    // Without a layout element, the pivot and anchors are moved together to the
                    // custom pivot or to the top-left corner (0, 1), so the anchored position set
                    // at the end is measured from that point.
                    if (_layoutElement.IsNull())
                    {
                        if (_useCustomPivot)
                        {
                            rectTransform.pivot = _customPivot;
                            rectTransform.anchorMin = _customPivot;
                            rectTransform.anchorMax = _customPivot;
                        }
                        else
                        {
                            rectTransform.pivot = new Vector2(0.0f, 1.0f);
                            rectTransform.anchorMin = new Vector2(0.0f, 1.0f);
                            rectTransform.anchorMax = new Vector2(0.0f, 1.0f);
                        }
                    }
                }

                // Refreshes the cached parent after a re-parent; the cached layout components are
                // not looked up again.
                if(_parentRect.IsNotNull() && _parentRect.transform != transform.parent)
                {
                    // We have been re-parented
                    _parentRect = transform.parent as RectTransform;
                }

                var textRect = Vector2.zero;

                // Legacy Text wins when both are present; with neither, the size stays zero and
                // the sizing block is skipped.
                if (_text.IsNotNull())
                {
                    textRect = new Vector2(_text.preferredWidth, _text.preferredHeight);
                }
                else if (_tmpro.IsNotNull())
                {
                    textRect = new Vector2(_tmpro.preferredWidth, _tmpro.preferredHeight);
                }

                // Null when there is no layout element, which also sends the rect to the margin
                // placement at the end.
                IUIManualLayout parentLayout = _layoutElement?.parentLayout;
                if (textRect != Vector2.zero)
                {
                    // Height margins are used only in the fit-to-parent step; otherwise the text
                    // height is taken without them.
                    float widthMargin = _rightMargin + _leftMargin;
                    float heightMargin = _bottomMargin + _topMargin;
                    if (!parentLayout.IsDestroyed())
                    {
                        widthMargin += parentLayout.rightMargin + parentLayout.leftMargin;
                        heightMargin += parentLayout.bottomMargin + parentLayout.topMargin;

                        // In a horizontal layout, an element with a flexible width of 1 or more
                        // keeps its current width. If the text would overflow, for example 300
                        // wide plus 20 of margin against a width of 250, the element keeps the 250
                        // width, takes the text height and pushes that height to the parent.
                        // Otherwise a taller fixed height on the parent element wins, and failing
                        // that the current size is kept.
                        if (parentLayout.layoutType == LayoutType.horizontal)
                        {
                            if(_layoutElement.flexibleSize.x >= 1f)
                            {
                                if((textRect.x + widthMargin) > rectTransform.sizeDelta.x)
                                {
                                    textRect = new Vector2(rectTransform.sizeDelta.x, textRect.y);
                                    _parentRect.sizeDelta = new Vector2(_parentRect.sizeDelta.x, textRect.y);
                                }
                                else if(_parentLayoutElement.IsNotNull() && _parentLayoutElement.fixedSize.y > textRect.y)
                                {
                                    textRect.y = _parentLayoutElement.fixedSize.y;
                                    textRect.x = rectTransform.sizeDelta.x;
                                }
                                else
                                {
                                    textRect = rectTransform.sizeDelta;
                                }
                            }
                            else
                            {
                                // A non-flexible element is sized to the text plus margins,
                                // keeping its current height only when _fitHeight is set.
                                if (_fitHeight)
                                {
                                    textRect = new Vector2(textRect.x + widthMargin, rectTransform.sizeDelta.y);
                                }
                                else
                                {
                                    textRect = new Vector2(textRect.x + widthMargin, textRect.y);
                                }
                            }
                        }
                        else
                        {
                            // Outside a horizontal layout the height follows the text, and
                            // _fitWidth keeps the current width.
                            if (_fitWidth)
                            {
                                textRect = new Vector2(rectTransform.sizeDelta.x, textRect.y);
                            }
                            else
                            {
                                textRect = new Vector2(textRect.x + widthMargin, textRect.y);
                            }
                        }
                    }

                    // The fit flags override the above with the parent's size minus margins: a
                    // parent 500 wide with 20 of margins gives 480.
                    if (_fitWidth || _fitHeight)
                    {
                        textRect = new Vector2(_fitWidth ? _parentRect.sizeDelta.x - widthMargin : textRect.x, _fitHeight ? _parentRect.sizeDelta.y - heightMargin : textRect.y);
                    }

                    rectTransform.sizeDelta = textRect;

                    if(_copyValuesToFixedSizes && _layoutElement.IsNotNull())
                    {
                        _layoutElement.fixedSize = textRect;
                    }
                }

                // Places the rect by margins: left and top by default, right when the pivot is on
                // the right edge (x ≈ 1) and bottom when it is on the bottom edge (y ≈ 0). The top
                // margin is negated because y grows upward.
                if (parentLayout.IsNull())
                {
                    float x = _leftMargin;
                    float y = -_topMargin;

                    if (Mathf.Approximately(rectTransform.pivot.x, 1.0f))
                    {
                        x = -_rightMargin;
                    }

                    if (Mathf.Approximately(rectTransform.pivot.y, 0.0f))
                    {
                        y = _bottomMargin;
                    }

                    rectTransform.anchoredPosition = new Vector2(x, y);
                }
            }
        }
    }
}
