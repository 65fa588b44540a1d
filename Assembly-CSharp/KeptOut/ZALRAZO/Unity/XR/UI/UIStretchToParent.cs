/*
 * Sizes and positions a RectTransform inside its parent by subtracting four margins, given either
 * in local pixels or as clamped fractions of the parent's sizeDelta. Stretch caches the component
 * references once, then UpdateSize resizes at most once per frame, rebuilds the object's own
 * manual layout and walks the active descendants. While walking, it stretches descendants that
 * have their own enabled stretch, rebuilds bare layouts, and skips hidden subtrees. Static
 * dictionaries keyed by each transform's hash code hold the looked-up components and are shared by
 * every instance and by DoScale. DoScale tweens a scale and re-stretches or rebuilds the root on
 * every tween update.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using System.Collections.Generic;

namespace ZALRAZO.Unity.XR.UI
{
    /// <summary>
    /// Used to make a RectTransform adapt it's size to its parent.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public class UIStretchToParent : UIBehaviour, IUIStretch
    {
        /// <summary>
        /// When true, the four margin fields hold fractions of the parent's sizeDelta, each clamped
        /// to 0-1 when read, instead of local pixels.
        /// </summary>
        [SerializeField] private bool _usePercentagesAsMargin = false;
        [SerializeField] private float _left = 0f;
        [SerializeField] private float _right = 0f;
        [SerializeField] private float _top = 0f;
        [SerializeField] private float _bottom = 0f;
        /// <summary>
        /// Replaces the parent width only when computing this object's width; percentage margins
        /// are still taken from the parent's own sizeDelta.
        /// </summary>
        [SerializeField] private float _fixedWidth = 0f;
        [SerializeField] private float _fixedHeight = 0f;
        [SerializeField] private bool _useCustomPivot = false;
        /// <summary>
        /// Used for anchorMin, anchorMax and pivot together when _useCustomPivot is set; the
        /// default (0, 1) matches the top-left setup used otherwise.
        /// </summary>
        [SerializeField] private Vector2 _customPivot = new Vector2(0f, 1f);

        [System.NonSerialized] private RectTransform _parentRect;
        [System.NonSerialized] private RectTransform m_Rect;
        [System.NonSerialized] private IUIManualLayout _layout;
        [System.NonSerialized] private IUIManualLayout _parentLayout;
        [System.NonSerialized] private IUIManualLayoutElement _layoutElement;
        /// <summary>
        /// Guards SetupCachedReferences so the lookups and the anchor/pivot setup run once, until
        /// ForceResetCachedValues clears it.
        /// </summary>
        private bool _initDone = false;
        /// <summary>
        /// Holds the Time.frameCount of the last UpdateSize, so that later calls in the same frame
        /// do nothing, including the child walk.
        /// </summary>
        private int _lastRebuildFrame = -1;

        /// <summary>
        /// These five caches are static, so they are shared across all instances. Entries are only
        /// ever added, never refreshed; a component added or removed after its transform was cached
        /// is not seen until ClearStaticCache runs.
        /// </summary>
        private static Dictionary<int, Canvas> _cachedCanvases;
        private static Dictionary<int, CanvasGroup> _cachedCanvasGroups;
        private static Dictionary<int, IUIStretch> _cachedUIStretches;
        private static Dictionary<int, IUIManualLayout> _cachedLayouts;
        private static Dictionary<int, IUIManualLayoutElement> _cachedLayoutElements;

        /// <summary>
        /// We use percentages instead of fixed margin.
        /// </summary>
        public bool usePercentagesAsMargin { get { return _usePercentagesAsMargin; } }
        /// <summary>
        /// Left margin in local space pixels. <br />
        /// When <c>usePercentageAsMargin</c> is <c>True</c>, this value is as <c>ratio:[0-1]</c>
        /// </summary>
        public float leftMargin
        {
            get
            {
                if (_usePercentagesAsMargin == false)
                {
                    return _left;
                }
                else
                {
                    // The opposite side is passed by ref, so its clamped and possibly reduced
                    // value is written back into _right. _left itself is adjusted only for this
                    // return value.
                    return ConvertPercentageToPixelsWidth(_left, ref _right); ;
                }
            }
            set { _left = value; }
        }
        /// <summary>
        /// Right margin in local space pixels. <br />
        /// When <c>usePercentageAsMargin</c> is <c>True</c>, this value is as <c>ratio:[0-1]</c>
        /// </summary>
        public float rightMargin
        {
            get
            {
                if (_usePercentagesAsMargin == false)
                {
                    return _right;
                }
                else
                {
                    return ConvertPercentageToPixelsWidth(_right, ref _left); ;
                }
            }
            set { _right = value; }
        }
        /// <summary>
        /// Top margin in local space pixels. <br />
        /// When <c>usePercentageAsMargin</c> is <c>True</c>, this value is as <c>ratio:[0-1]</c>
        /// </summary>
        public float topMargin
        {
            get
            {
                if (_usePercentagesAsMargin == false)
                {
                    return _top;
                }
                else
                {
                    // As with the width margins, the opposite side, here _bottom, is written back
                    // through ref after clamping.
                    return ConvertPercentageToPixelsHeight(_top, ref _bottom); ;
                }
            }
            set { _top = value; }
        }
        /// <summary>
        /// Bottom margin in local space pixels. <br />
        /// When <c>usePercentageAsMargin</c> is <c>True</c>, this value is as <c>ratio:[0-1]</c>
        /// </summary>
        public float bottomMargin
        {
            get
            {
                if (_usePercentagesAsMargin == false)
                {
                    return _bottom;
                }
                else
                {
                    return ConvertPercentageToPixelsHeight(_bottom, ref _top); ;
                }
            }
            set { _bottom = value; }
        }
        /// <summary>
        /// If greater than 0, the <c>UIStretchToParent</c> will use this value instead of <c>_parentRect.sizeDelta.x</c>
        /// </summary>
        public float fixedWidth
        {
            get { return _fixedWidth; }
            set { _fixedWidth = value; }
        }
        /// <summary>
        /// If greater than 0, the <c>UIStretchToParent</c> will use this value instead of <c>_parentRect.sizeDelta.y</c>
        /// </summary>
        public float fixedHeight
        {
            get { return _fixedHeight; }
            set { _fixedHeight = value; }
        }
        /// <summary>
        /// When true, the pivot will be set on the specified custom pivot.
        /// </summary>
        public bool useCustomPivot
        {
            get { return _useCustomPivot; }
            set
            {
                _useCustomPivot = value;
                // When the rect is already cached, the anchors and pivot are applied at once.
                // Otherwise SetupCachedReferences applies them on the first Stretch.
                if (m_Rect != null)
                {
                    if (_useCustomPivot == true)
                    {
                        m_Rect.anchorMin = _customPivot;
                        m_Rect.anchorMax = _customPivot;
                        m_Rect.pivot = _customPivot;
                    }
                    else
                    {
                        m_Rect.anchorMin = new Vector2(0, 1);
                        m_Rect.anchorMax = new Vector2(0, 1);
                        m_Rect.pivot = new Vector2(0, 1);
                    }
                }
            }
        }
        /// <summary>
        /// If <c>useCustomPivot</c> is <c>True</c>, the pivot and anchors will be set to this value. <br />
        /// Default is top-left.
        /// </summary>
        public Vector2 customPivot
        {
            get { return _customPivot; }
            set
            {
                // Turning useCustomPivot off still puts the anchors and pivot back on top-left, so
                // setting a pivot while it is off has no visible effect until it is turned on.
                _customPivot = value;
                if (m_Rect != null)
                {
                    if (_useCustomPivot == true)
                    {
                        m_Rect.anchorMin = _customPivot;
                        m_Rect.anchorMax = _customPivot;
                        m_Rect.pivot = _customPivot;
                    }
                    else
                    {
                        m_Rect.anchorMin = new Vector2(0, 1);
                        m_Rect.anchorMax = new Vector2(0, 1);
                        m_Rect.pivot = new Vector2(0, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Maps to the behaviour's enabled flag, which PropagateToChildren reads to decide whether
        /// to call Stretch on this component.
        /// </summary>
        public bool active { get { return enabled; }  set { enabled = value; } }

        /// <summary>
        /// Clears the instance references so that the next Stretch looks them up again and
        /// reapplies the anchors and pivot. _lastRebuildFrame is not cleared, so a second Stretch
        /// in the same frame still does not resize.
        /// </summary>
        public void ForceResetCachedValues()
        {
            m_Rect = null;
            _parentRect = null;
            _layout = null;
            _parentLayout = null;
            _layoutElement = null;
            _initDone = false;
        }

        /// <summary>
        /// SetupCachedReferences must run before UpdateSize, because UpdateSize reads m_Rect and
        /// _parentRect without checking them.
        /// </summary>
        public void Stretch()
        {
            SetupCachedReferences();
            UpdateSize();
        }

        #region CACHE
        private void SetupCachedReferences()
        {
            if (_initDone == false)
            {
                // Putting anchorMin, anchorMax and pivot on the same point makes sizeDelta the
                // real size of the rect. anchoredPosition then becomes an offset from that one
                // point in the parent, which the position math in UpdateSize relies on.
                m_Rect = transform as RectTransform;
                if (_useCustomPivot == true)
                {
                    m_Rect.anchorMin = _customPivot;
                    m_Rect.anchorMax = _customPivot;
                    m_Rect.pivot = _customPivot;
                }
                else
                {
                    m_Rect.anchorMin = new Vector2(0, 1);
                    m_Rect.anchorMax = new Vector2(0, 1);
                    m_Rect.pivot = new Vector2(0, 1);
                }
                // If the parent is not a RectTransform, this stays null and IsValidParent keeps
                // returning false until the cached values are reset.
                _parentRect = transform.parent as RectTransform;
                _layout = GetComponent<IUIManualLayout>();
                if (transform.parent != null)
                {
                    _parentLayout = transform.parent.GetComponent<IUIManualLayout>();
                }
                _layoutElement = GetComponent<IUIManualLayoutElement>();
                _initDone = true;
            }
        }
        #endregion

        #region STRETCH

        private bool IsValidParent()
        {
            bool valid = false;
            if (_parentRect != null)
            {
                // Picks up a new parent after reparenting. If the new parent is not a
                // RectTransform, _parentRect becomes null and the parent is not valid.
                if (_parentRect.transform != transform.parent)
                    _parentRect = transform.parent as RectTransform;
                // While a prefab is open in the editor's prefab stage, the stage root object
                // itself is never resized; its children still are.
                if (PlayMode.isEditor == true && EditorUtils.prefabStageActive == true)
                {
                    if (gameObject != EditorUtils.getPrefabStageRootObject)
                    {
                        valid = true;
                    }
                }
                else
                {
                    valid = true;
                }
                // A parent with zero or negative width or height is refused, so a collapsed parent
                // never drives this rect to a negative size.
                if (valid == true)
                    valid = _parentRect != null && _parentRect.sizeDelta.x > 0 && _parentRect.sizeDelta.y > 0;
            }
            return valid;
        }

        private void UpdateSize()
        {
            // The frame check applies per instance, so several parents propagating into the same
            // child in one frame resize it once.
            if(_lastRebuildFrame != Time.frameCount)
            {
                if (IsValidParent() == true)
                {
                    float width, height, parentWidth, parentHeight;

                    // Example: parent sizeDelta 400x300 with margins left 10, right 20, top 5 and
                    // bottom 15 gives a size of 370x280. With the top-left pivot, the position is
                    // (10, -5).
                    parentWidth = _fixedWidth > 0 ? _fixedWidth : _parentRect.sizeDelta.x;
                    parentHeight = _fixedHeight > 0 ? _fixedHeight : _parentRect.sizeDelta.y;

                    width = parentWidth - (leftMargin + rightMargin);
                    height = parentHeight - (topMargin + bottomMargin);
                    // Without a layout element, or with one that ignores layout, this component
                    // owns the whole position. Otherwise a parent layout keeps control of one
                    // axis.
                    if(_layoutElement == null || _layoutElement.ignoreLayout == true)
                    {
                        if (useCustomPivot == false)
                        {
                            // With the default top-left pivot, the position is simply the left
                            // margin and the top margin, negated because y grows upward.
                            m_Rect.anchoredPosition = new Vector2(leftMargin, -topMargin);
                        }
                        else
                        {
                            // posX works out to left*(1-px) - right*px, which places the left edge
                            // at leftMargin for any pivot x. Example: pivot 0.5, left 10, right 30
                            // gives 5 - 15 = -10. When px is 0 the formula reduces to leftMargin,
                            // which matches the branch that skips it.
                            float posX = leftMargin;
                            if (customPivot.x > 0)
                            {
                                posX = -(rightMargin * customPivot.x - leftMargin * (1 - customPivot.x));
                            }
                            // The y value works the same way from the bottom. Example: pivot y
                            // 0.5, top 10, bottom 30 gives posY = 5 - 15 = -10, so
                            // anchoredPosition.y is 10. When py is 1 it reduces to topMargin.
                            float posY = topMargin;
                            if (customPivot.y < 1)
                            {
                                posY = (topMargin * customPivot.y - bottomMargin * (1 - customPivot.y));
                            }
                            m_Rect.anchoredPosition = new Vector2(posX, -posY);
                        }
                    }
                    else if(_parentLayout != null)
                    {
                        // In a vertical parent layout only x is set, leaving the layout's own y
                        // untouched. In any other layout type only y is set, to -topMargin.
                        if (_parentLayout.layoutType == LayoutType.DYNAMIC_VERTICAL)
                        {
                            m_Rect.anchoredPosition = new Vector2(leftMargin, m_Rect.anchoredPosition.y);
                        }
                        else
                        {
                            m_Rect.anchoredPosition = new Vector2(m_Rect.anchoredPosition.x, -topMargin);
                        }
                    }
                    else
                    {
                        // Reached when a layout element takes part in layout but the parent has no
                        // manual layout, so the plain top-left placement is used.
                        m_Rect.anchoredPosition = new Vector2(leftMargin, -topMargin);
                    }
                    m_Rect.sizeDelta = new Vector2(width, height);
                }
                // The own layout and the child walk run even when the parent is not valid, so
                // children still update while this rect keeps its old size.
                if (_layout != null && _layout.enabled == true)
                {
                    _layout.Rebuild();
                }
                if (transform.childCount > 0)
                {
                    // This object is passed as the root, so PropagateToChildren skips it and
                    // starts with its children.
                    PropagateToChildren(transform, transform);
                }
                _lastRebuildFrame = Time.frameCount;
            }
        }

        /// <summary>
        /// Replaces every cache with a new, empty dictionary instead of clearing it. Each new
        /// dictionary's capacity is preset to the previous entry count, or to a default on the
        /// first call.
        /// </summary>
        public static void ClearStaticCache()
        {
            _cachedCanvases = new Dictionary<int, Canvas>(_cachedCanvases == null ? 10 : _cachedCanvases.Count);
            _cachedCanvasGroups = new Dictionary<int, CanvasGroup>(_cachedCanvasGroups == null ? 10 : _cachedCanvasGroups.Count);
            _cachedUIStretches = new Dictionary<int, IUIStretch>(_cachedUIStretches == null ? 50 : _cachedUIStretches.Count);
            _cachedLayouts = new Dictionary<int, IUIManualLayout>(_cachedLayouts == null ? 50 : _cachedLayouts.Count);
            _cachedLayoutElements = new Dictionary<int, IUIManualLayoutElement>(_cachedLayoutElements == null ? 100 : _cachedLayoutElements.Count);
        }

        /// <summary>
        /// Pre-fills all five caches for a whole subtree, inactive children included, so later
        /// walks do not need GetComponent. Each layout element also gets AssignCachedComponents
        /// once, when it is first cached.
        /// </summary>
        public static void CacheTransformAndChilds(Transform transform)
        {
            // _cachedCanvasGroups is not tested, but ClearStaticCache creates all five together.
            if (_cachedCanvases == null || _cachedLayouts == null || _cachedUIStretches == null || _cachedLayoutElements == null)
            {
                ClearStaticCache();
            }

            int hash = transform.GetHashCode();
            if (_cachedCanvases.ContainsKey(hash) == false)
            {
                _cachedCanvases.Add(hash, transform.GetComponent<Canvas>());
            }
            if (_cachedCanvasGroups.ContainsKey(hash) == false)
            {
                _cachedCanvasGroups.Add(hash, transform.GetComponent<CanvasGroup>());
            }
            if (_cachedUIStretches.ContainsKey(hash) == false)
            {
                _cachedUIStretches.Add(hash, transform.GetComponent<IUIStretch>());
            }
            if (_cachedLayouts.ContainsKey(hash) == false)
            {
                _cachedLayouts.Add(hash, transform.GetComponent<IUIManualLayout>());
            }
            if (_cachedLayoutElements.ContainsKey(hash) == false)
            {
                _cachedLayoutElements.Add(hash, transform.GetComponent<IUIManualLayoutElement>());
                if (_cachedLayoutElements[hash].IsDestroyed() == false)
                {
                    _cachedLayoutElements[hash].AssignCachedComponents();
                }
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                CacheTransformAndChilds(transform.GetChild(i));
            }
        }
        /// <summary>
        /// Walks the subtree depth-first. A disabled Canvas or a CanvasGroup with alpha near 0 ends
        /// the walk below that node. An enabled stretch component is stretched, and its own Stretch
        /// handles the nodes below it. A layout without a layout element is rebuilt instead. Only
        /// when none of these apply does the walk go on into the active children.
        /// </summary>
        public static void PropagateToChildren(Transform transformToCheck, Transform rootTransform)
        {
            if (transformToCheck.IsComponentDestroyed() == true)
                return;
            if (_cachedCanvases == null || _cachedLayouts == null || _cachedUIStretches == null || _cachedLayoutElements == null)
            {
                ClearStaticCache();
            }
            bool hasCanvas = false;

            int hash = transformToCheck.GetHashCode();

            // The root was handled by the caller. Recursive calls pass null as the root, so every
            // node below the root is examined.
            if (rootTransform == null || transformToCheck != rootTransform)
            {
                if (_cachedCanvases.ContainsKey(hash) == false)
                {
                    _cachedCanvases.Add(hash, transformToCheck.GetComponent<Canvas>());
                }
                if (_cachedCanvasGroups.ContainsKey(hash) == false)
                {
                    _cachedCanvasGroups.Add(hash, transformToCheck.GetComponent<CanvasGroup>());
                }
                if (_cachedCanvases[hash] != null && _cachedCanvases[hash].enabled == false)
                {
                    hasCanvas = true;
                }
                else if (_cachedCanvasGroups[hash] != null && Mathf.Approximately(_cachedCanvasGroups[hash].alpha, 0f) == true)
                {
                    hasCanvas = true;
                }
                else
                {
                    if (_cachedUIStretches.ContainsKey(hash) == false)
                    {
                        _cachedUIStretches.Add(hash, transformToCheck.GetComponent<IUIStretch>());
                    }
                    // Once hasCanvas is set, this node's children are not visited here, because
                    // its Stretch walks them itself.
                    if (_cachedUIStretches[hash].IsDestroyed() == false && _cachedUIStretches[hash].enabled == true)
                    {
                        hasCanvas = true;
                        _cachedUIStretches[hash].Stretch();
                    }
                    else
                    {
                        if (_cachedLayouts.ContainsKey(hash) == false)
                        {
                            _cachedLayouts.Add(hash, transformToCheck.GetComponent<IUIManualLayout>());
                        }
                        if (_cachedLayoutElements.ContainsKey(hash) == false)
                        {
                            _cachedLayoutElements.Add(hash, transformToCheck.GetComponent<IUIManualLayoutElement>());
                        }
                        // A layout on an object that is itself a layout element is left alone
                        // here, and the walk goes on into its children.
                        if (_cachedLayouts[hash].IsDestroyed() == false
                            && _cachedLayoutElements[hash].IsDestroyed() == true
                            && _cachedLayouts[hash].enabled == true)
                        {
                            hasCanvas = true;
                            _cachedLayouts[hash].Rebuild();
                        }
                    }
                }
            }

            if (hasCanvas == false)
            {
                for (int i = 0; i < transformToCheck.childCount; i++)
                {
                    Transform child = transformToCheck.GetChild(i);
                    // Inactive children and everything below them are skipped entirely. They are
                    // not even added to the caches.
                    if (child.gameObject.activeInHierarchy == true)
                    {
                        PropagateToChildren(child, null);
                    }
                }
            }
        }

        /// <summary>
        /// Only components already in the static caches are used. A root that has never been cached
        /// just scales, with no re-stretch during the tween.
        /// </summary>
        public static Sequence DoScale(Transform root, Vector3 targetScale, float time, Ease ease = Ease.Linear)
        {
            int hash = root.GetHashCode();
            IUIManualLayout layoutComponent = null;
            IUIStretch stretchComponent = null;
            if (_cachedLayouts != null && _cachedLayouts.ContainsKey(hash) == true)
            {
                layoutComponent = _cachedLayouts[hash];
            }
            if (_cachedUIStretches != null && _cachedUIStretches.ContainsKey(hash) == true)
            {
                stretchComponent = _cachedUIStretches[hash];
            }

            var seq = DOTween.Sequence();
            seq.Append(root.DOScale(targetScale, time).SetEase(ease));

            if (layoutComponent != null || stretchComponent != null)
            {
                // While the scale changes, the root's stretch is rerun on every tween update, or
                // else its layout is rebuilt. Stretch still limits each UIStretchToParent to one
                // resize per frame.
                seq.OnUpdate(delegate {
                    if (stretchComponent != null)
                    {
                        stretchComponent.Stretch();
                    }
                    else if (layoutComponent != null)
                    {
                        layoutComponent.Rebuild();
                    }
                });
            }

            return seq;
        }
        #endregion

        /// <summary>
        /// Clamps both sides to 0-1. If they add up to more than 1, the excess is split evenly.
        /// Example: 0.7 and 0.5 add up to 1.2, so each loses 0.1, which leaves 0.6 for this side
        /// and 0.4 for the other. The result is this side's fraction times the parent's
        /// sizeDelta.x.
        /// </summary>
        float ConvertPercentageToPixelsWidth(float inputValue, ref float otherSideValue)
        {
            if (inputValue < 0)
            {
                inputValue = 0;
            }
            else if (inputValue > 1)
            {
                inputValue = 1;
            }
            if (otherSideValue < 0)
            {
                otherSideValue = 0;
            }
            else if (otherSideValue > 1)
            {
                otherSideValue = 1;
            }
            if (otherSideValue + inputValue > 1)
            {
                float fix = (otherSideValue + inputValue - 1) / 2;
                inputValue -= fix;
                otherSideValue -= fix;
            }
            return _parentRect.sizeDelta.x * inputValue;
        }

        /// <summary>
        /// Same clamping and even split as the width version, applied to the parent's sizeDelta.y.
        /// Example: 0.7 and 0.5 become 0.6 and 0.4, and the result is 0.6 times the parent's
        /// height.
        /// </summary>
        float ConvertPercentageToPixelsHeight(float inputValue, ref float otherSideValue)
        {
            if (inputValue < 0)
            {
                inputValue = 0;
            }
            else if (inputValue > 1)
            {
                inputValue = 1;
            }
            if (otherSideValue < 0)
            {
                otherSideValue = 0;
            }
            else if (otherSideValue > 1)
            {
                otherSideValue = 1;
            }
            if (otherSideValue + inputValue > 1)
            {
                float fix = (otherSideValue + inputValue - 1) / 2;
                inputValue -= fix;
                otherSideValue -= fix;
            }
            return _parentRect.sizeDelta.y * inputValue;
        }
    }
}
