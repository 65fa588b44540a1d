/*
 * Sizes and places a RectTransform child inside a manual layout parent (IUIManualLayout), which
 * calls Rebuild with the layout type, its own size, the running position offset, the margins (x
 * left, y right, z top, w bottom), the sum of flexible weights and the child's index. Rebuild
 * writes sizeDelta and anchoredPosition, rebuilds a nested layout on the same object if there is
 * one, and returns the size it applied. Lookups of the rect, the own and parent layouts, the
 * Canvas and the CanvasGroup are lazy and cached, and each flag allows only one attempt per reset.
 * The first access to the rect also forces pivot and anchors onto one corner unless ignoreLayout
 * is set.
 */
using ZALRAZO.Unity.Serializable;
using ZALRAZO.Unity.UI;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.XR.UI {
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public class UIManualLayoutElement : UIBehaviour, IUIManualLayoutElement {
        /// <summary>
        /// Maps straight to Behaviour.enabled, so turning it off disables the component itself.
        /// </summary>
        public bool active { get => enabled; set => enabled = value; }

        [SerializeField]
        private bool _ignoreLayout = false;
        public bool ignoreLayout { get => _ignoreLayout; set => _ignoreLayout = value; }

        /// <summary>
        /// A weight: Rebuild divides it by the sum of the siblings' weights on each axis.
        /// </summary>
        [SerializeField]
        private Vector2 _flexibleSize = Vector2.zero;
        public Vector2 flexibleSize { get => _flexibleSize; set => _flexibleSize = value; }

        /// <summary>
        /// An axis above zero overrides flexible sizing on that axis; zero or below means flexible.
        /// </summary>
        [SerializeField]
        private Vector2 _fixedSize = Vector2.zero;
        public Vector2 fixedSize { get => _fixedSize; set => _fixedSize = value; }

        [SerializeField]
        private bool _useCustomPivot = false;
        public bool useCustomPivot { get => _useCustomPivot; set => _useCustomPivot = value; }

        /// <summary>
        /// Defaults to (0,1), the same top-left corner AssignCachedComponents uses when no custom
        /// pivot is set.
        /// </summary>
        [SerializeField]
        private Vector2 _customPivot = new Vector2(0, 1);
        public Vector2 customPivot { get => _customPivot; set => _customPivot = value; }

        [NonSerialized]
        private RectTransform m_Rect;
        public RectTransform rectTransform {
            // Going through AssignCachedComponents means the first read can also rewrite pivot and
            // anchors.
            get {
                if(m_Rect == null) {
                    AssignCachedComponents();
                }
                return m_Rect;
            }
        }

        /// <summary>
        /// The flag limits GetComponent to one attempt, so an object without a layout is not
        /// searched again on every access.
        /// </summary>
        private bool _attemptToAssignSelfLayoutDone;
        [NonSerialized]
        private IUIManualLayout _selfLayout;
        public IUIManualLayout selfLayout {
            get {
                if(IGameObjectHelper.IsDestroyed(_selfLayout) && !_attemptToAssignSelfLayoutDone) {
                    _attemptToAssignSelfLayoutDone = true;
                    _selfLayout = GetComponent<IUIManualLayout>();
                }
                return _selfLayout;
            }
        }

        private bool _attemptToAssignParentLayoutDone;
        [NonSerialized]
        private IUIManualLayout _parentLayout;
        public IUIManualLayout parentLayout {
            get {
                // After a failed attempt the field stays empty until ForceResetCachedValues or a
                // Grid rebuild clears the flag; the second branch refetches after reparenting,
                // when the cached layout is no longer on transform.parent.
                if(IGameObjectHelper.IsDestroyed(_parentLayout) && !_attemptToAssignParentLayoutDone) {
                    _attemptToAssignParentLayoutDone = true;
                    _parentLayout = transform.parent.GetComponent<IUIManualLayout>();
                } else if(!IGameObjectHelper.IsDestroyed(_parentLayout) && _parentLayout.transform != transform.parent) {
                    _parentLayout = transform.parent.GetComponent<IUIManualLayout>();
                }
                return _parentLayout;
            }
        }

        private bool _attemptToAssignSelfCanvasDone;
        [NonSerialized]
        private Canvas _selfCanvas;
        public Canvas selfCanvas {
            get {
                if(_selfCanvas == null && !_attemptToAssignSelfCanvasDone) {
                    _attemptToAssignSelfCanvasDone = true;
                    _selfCanvas = GetComponent<Canvas>();
                }
                return _selfCanvas;
            }
        }

        private bool _attemptToAssignSelfCanvasGroupDone;
        [NonSerialized]
        private CanvasGroup _selfCanvasGroup;
        public CanvasGroup selfCanvasGroup {
            get {
                if(_selfCanvasGroup == null && !_attemptToAssignSelfCanvasGroupDone) {
                    _attemptToAssignSelfCanvasGroupDone = true;
                    _selfCanvasGroup = GetComponent<CanvasGroup>();
                }
                return _selfCanvasGroup;
            }
        }

        /// <summary>
        /// When set, and both some fixed and some flexible size are given, an axis with a fixed
        /// size takes the computed value of the other axis.
        /// </summary>
        [SerializeField]
        private bool _copyFlexibleSizeToFixedSize = false;

        /// <summary>
        /// Pivot and anchors are set to the same point, so anchoredPosition is measured from that
        /// corner of the parent. This only runs while m_Rect is unset.
        /// </summary>
        public void AssignCachedComponents() {
            if(m_Rect == null) {
                m_Rect = transform as RectTransform;
                if(ignoreLayout == false) {
                    if(_useCustomPivot) {
                        m_Rect.pivot = _customPivot;
                        m_Rect.anchorMin = _customPivot;
                        m_Rect.anchorMax = _customPivot;
                    } else {
                        m_Rect.pivot = new Vector2(0, 1);
                        m_Rect.anchorMin = new Vector2(0, 1);
                        m_Rect.anchorMax = new Vector2(0, 1);
                    }
                }
            }
        }

        /// <summary>
        /// The next access re-resolves every cached reference and applies the pivot and anchors
        /// again.
        /// </summary>
        public void ForceResetCachedValues() {
            m_Rect = null;
            _parentLayout = null;
            _selfLayout = null;
            _attemptToAssignSelfLayoutDone = false;
            _attemptToAssignParentLayoutDone = false;
            _attemptToAssignSelfCanvasDone = false;
            _attemptToAssignSelfCanvasGroupDone = false;
        }

        public Vector2 Rebuild(LayoutType layoutType, Vector2 parentSize, Vector2 positionOffset, Vector4 margins, Vector2 totalFlexibleSize, int layoutIndex) {
            AssignCachedComponents();
            Vector2 pivot = m_Rect.pivot;
            // Offsets are flipped for a right or bottom pivot so they grow away from the anchored
            // corner. With a top pivot, the later -positionOffset.y moves downward; with a bottom
            // pivot, the two negations cancel and it moves upward.
            if(Mathf.Approximately(pivot.x, 1)) {
                positionOffset.x *= -1;
            }
            if(Mathf.Approximately(pivot.y, 0)) {
                positionOffset.y *= -1;
            }

            float parentSizeWidthWithMargins = parentSize.x - (margins.x + margins.y);
            float parentSizeHeightWithMargins = parentSize.y - (margins.z + margins.w);

            Vector2 selfSize = _fixedSize;
            // Clearing the flag lets a missing parent layout be looked up again before cellSize is
            // read.
            if(layoutType == LayoutType.Grid) {
                _attemptToAssignParentLayoutDone = false;
                selfSize = parentLayout.cellSize;
            } else {
                Vector2 selfSizeFlexible = flexibleSize;
                // Example: weight 1 with a total of 3 becomes 1/3. A total of zero leaves the raw
                // weight as the fraction.
                if(totalFlexibleSize.x > 0) {
                    selfSizeFlexible.x /= totalFlexibleSize.x;
                }
                if(totalFlexibleSize.y > 0) {
                    selfSizeFlexible.y /= totalFlexibleSize.y;
                }

                if(selfSize.x <= 0) {
                    // A Vertical layout with a non-negative weight fills the width after margins.
                    // Otherwise the width is scaled by the fraction: width 300 at 1/3 gives 100.
                    selfSize.x = layoutType == LayoutType.Vertical && selfSizeFlexible.x >= 0 ? parentSizeWidthWithMargins : (parentSizeWidthWithMargins * selfSizeFlexible.x);
                }
                if(selfSize.y <= 0) {
                    selfSize.y = layoutType == LayoutType.Horizontal && selfSizeFlexible.y >= 0 ? parentSizeHeightWithMargins : (parentSizeHeightWithMargins * selfSizeFlexible.y);
                }
                // Example: fixed (50,0), flexible (0,1), Horizontal, height 200: y becomes 200,
                // then x is set to y, giving 200×200.
                if(_copyFlexibleSizeToFixedSize && (_fixedSize.x > 0 || _fixedSize.y > 0) && (_flexibleSize.x > 0 || _flexibleSize.y > 0)) {
                    if(_fixedSize.x > 0) {
                        selfSize.x = selfSize.y;
                    }
                    if(_fixedSize.y > 0) {
                        selfSize.y = selfSize.x;
                    }
                }
            }
            m_Rect.sizeDelta = selfSize;

            if(layoutType == LayoutType.Horizontal) {
                // With a bottom pivot, -margins.z equals the bottom margin, so the element sits
                // that far up from the bottom edge.
                if(Mathf.Approximately(pivot.y, 0)) {
                    margins.z = -margins.w;
                }
                m_Rect.anchoredPosition = new Vector2(positionOffset.x, -margins.z);
            } else if(layoutType == LayoutType.Vertical) {
                // With a right pivot, the x position becomes the negated right margin, measured in
                // from the right edge.
                if(Mathf.Approximately(pivot.x, 1)) {
                    margins.x = -margins.y;
                }
                m_Rect.anchoredPosition = new Vector2(margins.x, -positionOffset.y);
            } else {
                // Columns are the cells that fit in the width after margins. If spacing makes them
                // overflow, columns are dropped until they fit. Example: width 300, no margins, cell 100,
                // spacing 10: 3 × 100 + 2 × 10 = 320 > 300, so 2 columns.
                int amount = Mathf.Max(1, (int)((parentLayout.rectTransform.sizeDelta.x - (margins.x + margins.y)) / parentLayout.cellSize.x));
                while(amount > 1) {
                    float min = margins.x + margins.y + ((amount - 1) * parentLayout.gridSpacing.x) + (parentLayout.cellSize.x * amount);
                    if(parentLayout.rectTransform.sizeDelta.x >= min) {
                        break;
                    }
                    amount--;
                }
                int line = (int)(layoutIndex / (float)amount);
                int column = layoutIndex - (line * amount);

                // A top pivot lays rows downward (negative y) from the top margin; a bottom pivot
                // lays them upward from the bottom margin.
                float ySign = -1;
                if(Mathf.Approximately(pivot.y, 0)) {
                    margins.z = margins.w;
                    ySign = 1;
                }
                // Example: column 2, cell 100, spacing 10, left margin 5 gives x = 5 + 200 + 20 =
                // 225.
                float xOff = column == 0 ? 0 : (column * parentLayout.gridSpacing.x);
                float yOff = line == 0 ? 0 : (line * parentLayout.gridSpacing.y);
                m_Rect.anchoredPosition = new Vector2(margins.x + (column * parentLayout.cellSize.x) + xOff, ySign * ((line * parentLayout.cellSize.y) + yOff + margins.z));
            }

            // The nested layout is rebuilt after sizeDelta is written, so it lays out against the
            // new size.
            if(selfLayout != null) {
                _selfLayout.Rebuild();
            }
            return m_Rect.sizeDelta;
        }
    }
}
