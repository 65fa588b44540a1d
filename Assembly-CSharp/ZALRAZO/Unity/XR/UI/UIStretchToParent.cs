/*
 * Sizes and places a RectTransform to fill its parent, less four margins given in pixels or as
 * fractions of the parent's size. It then rebuilds its own manual layout and passes the stretch
 * down to its descendants. Stretch caches component references once, which also sets anchors and
 * pivot to the top-left corner or a custom point. UpdateSize then does the work at most once per
 * frame. Static PropagateToChildren walks the descendants and stops at hidden canvases or groups,
 * and at nodes with their own enabled stretch or layout. Component lookups go into static
 * dictionaries keyed by Transform hash code, shared by all instances; DoScale reuses them to
 * re-stretch while a scale tween runs.
 */
using System;
using System.Collections.Generic;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.UI.Interfaces;
using ZALRAZO.Core.Unity.Utils;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR.UI
{
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public class UIStretchToParent : UIBehaviour, IUIStretch
    {
        // // // PUBLIC FIELDS AND PROPERTIES // // //

        public RectTransform rectTransform
        {
            // Reading this property runs the one-time setup, so the first read also overwrites the
            // anchors and pivot.
            get
            {
                SetupCachedReferences();
                return _rectTransform;
            }
        }

        public bool usePercentagesAsMargin => _usePercentagesAsMargin;

        /// <summary>
        /// In percentage mode each margin getter clamps the stored values to 0..1 and writes back a
        /// reduced value to the opposite side, so results depend on read order. With _left and
        /// _right at 0.6, leftMargin gives 0.5 and sets _right to 0.5; rightMargin then gives 0.45
        /// and sets _left to 0.55. Percentage reads also need _parentRect to be set.
        /// </summary>
        public float leftMargin
        {
            get
            {
                if (_usePercentagesAsMargin)
                {
                    return ConvertPercentageToPixelsWidth(_left, ref _right);
                }

                return _left;
            }
            set => _left = value;
        }

        public float rightMargin
        {
            get
            {
                if (_usePercentagesAsMargin)
                {
                    return ConvertPercentageToPixelsWidth(_right, ref _left);
                }

                return _right;
            }
            set => _right = value;
        }

        public float topMargin
        {
            get
            {
                if (_usePercentagesAsMargin)
                {
                    return ConvertPercentageToPixelsHeight(_top, ref _bottom);
                }

                return _top;
            }
            set => _top = value;
        }

        public float bottomMargin
        {
            get
            {
                if (_usePercentagesAsMargin)
                {
                    return ConvertPercentageToPixelsHeight(_bottom, ref _top);
                }

                return _bottom;
            }
            set => _bottom = value;
        }

        /// <summary>
        /// When above zero, this replaces the parent width as the base for the size. Percentage
        /// margins are still computed from the parent's own width.
        /// </summary>
        public float fixedWidth
        {
            get => _fixedWidth;
            set => _fixedWidth = value;
        }

        public float fixedHeight
        {
            get => _fixedHeight;
            set => _fixedHeight = value;
        }

        /// <summary>
        /// Both setters put anchorMin, anchorMax and pivot at one point, so the rect is placed from
        /// a single point of the parent; (0,1) is the parent's top-left corner.
        /// </summary>
        public bool useCustomPivot
        {
            get => _useCustomPivot;
            set
            {
                _useCustomPivot = value;
                if (rectTransform != null)
                {
                    if (_useCustomPivot)
                    {
                        rectTransform.anchorMin = _customPivot;
                        rectTransform.anchorMax = _customPivot;
                        rectTransform.pivot = _customPivot;
                    }
                    else
                    {
                        rectTransform.anchorMin = new Vector2(0, 1);
                        rectTransform.anchorMax = new Vector2(0, 1);
                        rectTransform.pivot = new Vector2(0, 1);
                    }
                }
            }
        }

        public Vector2 customPivot
        {
            get => _customPivot;
            set
            {
                _customPivot = value;
                if (rectTransform != null)
                {
                    if (_useCustomPivot)
                    {
                        rectTransform.anchorMin = _customPivot;
                        rectTransform.anchorMax = _customPivot;
                        rectTransform.pivot = _customPivot;
                    }
                    else
                    {
                        rectTransform.anchorMin = new Vector2(0, 1);
                        rectTransform.anchorMax = new Vector2(0, 1);
                        rectTransform.pivot = new Vector2(0, 1);
                    }
                }
            }
        }

        /// <summary>
        /// PropagateToChildren checks enabled to decide whether to call Stretch on this component.
        /// </summary>
        public bool active
        {
            get => enabled;
            set => enabled = value;
        }

        UnityEngine.Transform IGameObject.transform => transform;
        GameObject IGameObject.gameObject => gameObject;
        bool IGameObject.enabled { get => enabled; set => enabled = value; }

        // // // PUBLIC METHODS // // //

        public void ForceResetCachedValues()
        {
            _rectTransform = null;
            _parentRect= null;
            _layout = null;
            _parentLayout = null;
            _layoutElement = null;
            _initDone = false;
        }

		public void Stretch()
		{
			SetupCachedReferences();
			UpdateSize();
		}

        // // // PRIVATE FIELDS // // //

        private RectTransform _rectTransform;

		[SerializeField]
		private Vector2 _customPivot = new Vector2(0, 1);
		[SerializeField]
		private bool _usePercentagesAsMargin=false;
		[SerializeField]
		private float _left = 0f;
		[SerializeField]
		private float _right = 0f;
		[SerializeField]
		private float _top = 0f;
		[SerializeField]
		private float _bottom = 0f;
		[SerializeField]
		private float _fixedWidth = 0f;
		[SerializeField]
		private float _fixedHeight = 0f;
		[SerializeField]
		private bool _useCustomPivot = false;

		/// <summary>
		/// These references are looked up again at runtime and are not saved with the object.
		/// </summary>
		[NonSerialized]
		private RectTransform _parentRect = null;
		[NonSerialized]
		private IUIManualLayout _layout = null;
		[NonSerialized]
		private IUIManualLayout _parentLayout = null;
        [NonSerialized]
		private IUIManualLayoutElement _layoutElement = null;

        private bool _initDone;
		private int _lastRebuildFrame = -1;

		// // // INTERNAL METHODS // // //

		private void SetupCachedReferences()
		{
			// Runs once until ForceResetCachedValues. If the object had no RectTransform parent
			// here, _parentRect stays null and IsValidParent rejects every later size update.
			if (!_initDone)
			{
				_rectTransform = this.transform as RectTransform;

				if (_useCustomPivot)
				{
					_rectTransform.anchorMin = _customPivot;
					_rectTransform.anchorMax = _customPivot;
					_rectTransform.pivot = _customPivot;
				}
				else
				{
					_rectTransform.anchorMin = new Vector2(0, 1);
					_rectTransform.anchorMax = new Vector2(0, 1);
					_rectTransform.pivot = new Vector2(0, 1);
				}

				_parentRect = transform.parent as RectTransform;
				_layout = GetComponent<IUIManualLayout>();
				if (transform.parent != null)
					_parentLayout = transform.parent.GetComponent<IUIManualLayout>();
				_layoutElement = GetComponent<IUIManualLayoutElement>();

				_initDone = true;
			}
		}

		/// <summary>
		/// Returns false in three cases: no parent RectTransform was cached, the object is the root
		/// of an open prefab stage in the editor, or the parent size is zero or negative on either
		/// axis. A parent stretched so that its sizeDelta is zero counts as invalid.
		/// </summary>
		private bool IsValidParent()
		{
			bool isValid = false;

			if (_parentRect != null)
			{
				// Follows a reparenting that happened after the setup.
				if (_parentRect.transform != transform.parent)
				{
					_parentRect = transform.parent as RectTransform;
				}

				if (Core.Unity.PlayMode.isEditor && ZALRAZO.Unity.EditorUtils.prefabStageActive)
				{
					if (gameObject != ZALRAZO.Unity.EditorUtils.getPrefabStageRootObject)
					{
						isValid = true;
					}
				}
				else
				{
					isValid = true;
				}

				if (isValid)
				{
					isValid = _parentRect != null && _parentRect.sizeDelta.x > 0 && _parentRect.sizeDelta.y > 0;
				}
			}

			return isValid;
		}

        private void UpdateSize()
        {
	        // Limits the work to once per frame. The frame is stored at the end even when the
	        // parent was invalid.
	        if (_lastRebuildFrame == Time.frameCount)
	        {
		        return;
	        }

			if (IsValidParent())
            {
                float width;
                float height;

                // Example in pixel mode: a parent of 400x300 with margins left 10, right 30, top 5
                // and bottom 5 gives a size of 360x290 at (10,-5) from the top-left anchor.
                float parentWidth = _fixedWidth > 0 ? _fixedWidth : _parentRect.sizeDelta.x;
                float parentHeight = _fixedHeight > 0 ? _fixedHeight : _parentRect.sizeDelta.y;
                width = parentWidth - (leftMargin + rightMargin);
                height = parentHeight - (topMargin + bottomMargin);

                // The object only places itself when no active layout element drives it.
                if (_layoutElement == null || _layoutElement.ignoreLayout)
                {
                    if (!useCustomPivot)
                    {
                        rectTransform.anchoredPosition = new Vector2(leftMargin, -topMargin);
                    }
                    else
                    {
                        // Example: with pivot (0.5,0.5), left 10, right 30, top 6 and bottom 2, x
                        // = -(15-5) = -10 and y = 3-1 = 2. That gives (-10,-2), which in a 400x300
                        // parent leaves gaps of 10, 30, 6 and 2.
                        float x = leftMargin;
                        // A pivot x of 0 keeps the plain left offset, and a pivot y of 1 keeps the
                        // plain top offset.
                        if (customPivot.x > 0f)
                        {
                            x = -((rightMargin * customPivot.x) - (leftMargin * (1 - customPivot.x)));
                        }

                        float y = topMargin;
                        if (customPivot.y < 1f)
                        {
                            y = (topMargin * customPivot.y) - (bottomMargin * (1 - customPivot.y));
                        }

                        rectTransform.anchoredPosition = new Vector2(x, -y);
                    }
                }
                else
                {
                    // A horizontal parent layout owns x, so only y is set from the top margin;
                    // otherwise only x is set from the left margin. With no parent layout, both
                    // are set as for a top-left anchor.
                    rectTransform.anchoredPosition = _parentLayout != null ? (_parentLayout.layoutType == LayoutType.horizontal ? new Vector2(rectTransform.anchoredPosition.x, -topMargin) : new Vector2(leftMargin, rectTransform.anchoredPosition.y)) : new Vector2(leftMargin, -topMargin);
                } 

                rectTransform.sizeDelta = new Vector2(width, height);

            }

            // Rebuild runs after the size change so the layout works with the new size. It also
            // runs when the parent was invalid.
            if (_layout != null && _layout.enabled)
            {
                _layout.Rebuild();
            }

            if (transform.childCount > 0)
            {
                // Passing itself as root makes the walk skip this node and begin at its children.
                PropagateToChildren(transform, transform);
            }

            _lastRebuildFrame = Time.frameCount;
        }

		// // // PUBLIC STATIC METHODS // // //

        /// <summary>
        /// Clear all static cache
        /// </summary>
        public static void ClearStaticCache()
        {
            // The new dictionaries keep the old entry count as capacity, or use the default sizes
            // on the first call.
            _cachedCanvases = new Dictionary<int, Canvas>(_cachedCanvases == null ? 10 : _cachedCanvases.Count);
            _cachedCanvasGroups = new Dictionary<int, CanvasGroup>(_cachedCanvasGroups == null ? 10 : _cachedCanvasGroups.Count);
            _cachedUIStretches = new Dictionary<int, IUIStretch>(_cachedUIStretches == null ? 50 : _cachedUIStretches.Count);
            _cachedLayouts = new Dictionary<int, IUIManualLayout>(_cachedLayouts == null ? 50 : _cachedLayouts.Count);
            _cachedLayoutElements = new Dictionary<int, IUIManualLayoutElement>(_cachedLayoutElements == null ? 100 : _cachedLayoutElements.Count);
        }

		/// <summary>
		/// Cache Canvas,CanvasGroup, IUIStretch, IUIManualLayout and IUIManualLayoutElement from the Transform to all its childs
		/// </summary>
		public static void CacheTransformAndChilds(Transform transform)
		{
			// The dictionaries are created lazily on first use. A missing component is stored as
			// null, so the lookup for that object is not repeated until the cache is cleared.
			if (_cachedCanvases == null || _cachedLayouts == null || _cachedUIStretches == null || _cachedLayoutElements == null)
			{
				ClearStaticCache();
			}

			int key = transform.GetHashCode();

			if (!_cachedCanvases.ContainsKey(key))
			{
				_cachedCanvases.Add(key, transform.GetComponent<Canvas>());
			}

			if (!_cachedCanvasGroups.ContainsKey(key))
			{
				_cachedCanvasGroups.Add(key, transform.GetComponent<CanvasGroup>());
			}

			if (!_cachedUIStretches.ContainsKey(key))
			{
				_cachedUIStretches.Add(key, transform.GetComponent<IUIStretch>());
			}

			if (!_cachedLayouts.ContainsKey(key))
			{
				_cachedLayouts.Add(key, transform.GetComponent<IUIManualLayout>());
			}

			if (!_cachedLayoutElements.ContainsKey(key))
			{
				_cachedLayoutElements.Add(key, transform.GetComponent<IUIManualLayoutElement>());

				// AssignCachedComponents runs only when the element is first added to the cache.
				if (!IGameObjectHelper.IsDestroyed(_cachedLayoutElements[key]))
				{
					_cachedLayoutElements[key].AssignCachedComponents();
				}
			}
			
			// Visits every child, active or not, unlike PropagateToChildren.
			for (int i = 0; i < transform.childCount; i++)
			{
				CacheTransformAndChilds(transform.GetChild(i));
			}
		}

		private static Dictionary<int, Canvas> _cachedCanvases;
		private static Dictionary<int, CanvasGroup> _cachedCanvasGroups;
		private static Dictionary<int, IUIStretch> _cachedUIStretches;
		private static Dictionary<int, IUIManualLayout> _cachedLayouts;
		private static Dictionary<int, IUIManualLayoutElement> _cachedLayoutElements;

		/// <summary>
		/// Propagate the stretch to the active children of this transform unless they are hidden
		/// </summary>
		public static void PropagateToChildren(Transform transformToCheck, Transform rootTransform = null)
		{
			if (IGameObjectHelper.IsComponentDestroyed(transformToCheck))
			{
				return;
			}

			if (_cachedCanvases == null || _cachedLayouts == null || _cachedUIStretches == null || _cachedLayoutElements == null)
			{
				ClearStaticCache();
			}

			bool detectedPropagation = false;

			int key = transformToCheck.GetHashCode();

			// Only the root is skipped; recursive calls pass null, so every descendant below it is
			// checked.
			if (rootTransform == null || transformToCheck != rootTransform)
			{
                if (!_cachedCanvases.ContainsKey(key))
				{
					_cachedCanvases.Add(key, transformToCheck.GetComponent<Canvas>());
				}

                if (!_cachedCanvasGroups.ContainsKey(key))
				{
					_cachedCanvasGroups.Add(key, transformToCheck.GetComponent<CanvasGroup>());
				}

                //Do not propagate if visibility is disabled (has a canvas and is not enabled)
                if (_cachedCanvases[key] != null && !_cachedCanvases[key].enabled)
				{
					detectedPropagation = true;
				}
				else if (_cachedCanvasGroups[key] != null && !UIUtils.IsCanvasGroupVisible(_cachedCanvasGroups[key], true))
				{
					// Here detectedPropagation only means "stop descending". A hidden canvas group
					// blocks the whole subtree.
					detectedPropagation = true;
				}
				else
				{
                    if (!_cachedUIStretches.ContainsKey(key))
					{
						_cachedUIStretches.Add(key, transformToCheck.GetComponent<IUIStretch>());
					}

                    // An enabled stretch propagates into its own subtree from UpdateSize, so the
                    // walk stops here to avoid doing it twice.
                    if (!IGameObjectHelper.IsDestroyed(_cachedUIStretches[key]) && _cachedUIStretches[key].enabled)
					{
						detectedPropagation = true;
						_cachedUIStretches[key].Stretch();
					}
					else
					{
                        if (!_cachedLayouts.ContainsKey(key))
						{
							_cachedLayouts.Add(key, transformToCheck.GetComponent<IUIManualLayout>());
						}

						if (!_cachedLayoutElements.ContainsKey(key))
						{
							_cachedLayoutElements.Add(key, transformToCheck.GetComponent<IUIManualLayoutElement>());
						}

                        // A layout on an object that also carries a layout element is not rebuilt
                        // here, and the walk continues into its children.
                        if (!IGameObjectHelper.IsDestroyed(_cachedLayouts[key]) && IGameObjectHelper.IsDestroyed(_cachedLayoutElements[key]) && _cachedLayouts[key].enabled)
						{
							detectedPropagation = true;
							_cachedLayouts[key].Rebuild();
						}
					}
				}
			}

            if (!detectedPropagation)
			{
				for (int i = 0; i < transformToCheck.childCount; i++)
				{
					Transform child = transformToCheck.GetChild(i);
					// Inactive children and their subtrees are not visited.
					if (child.gameObject.activeInHierarchy)
					{
						PropagateToChildren(child,null);
					}
				}
			}
        }

		/// <summary>
		/// Uses only components already cached for root, for example by CacheTransformAndChilds.
		/// Before any caching, the tween only changes the scale.
		/// </summary>
		public static DG.Tweening.Sequence DoScale(Transform root, Vector3 targetScale, float time, Ease ease = Ease.Linear)
		{
			int key = root.GetHashCode();
			IUIManualLayout layoutComponent = null;
			IUIStretch stretchComponent = null;

			// Only components already cached for root are used; before any caching there are none.
			if (_cachedLayouts != null && _cachedLayouts.ContainsKey(key))
			{
				layoutComponent = _cachedLayouts[key];
			}
			if (_cachedUIStretches != null && _cachedUIStretches.ContainsKey(key))
			{
				stretchComponent = _cachedUIStretches[key];
			}
			
			Sequence tweenSequence = DOTweenUIUtils.CreateUnscaledSequence();
			tweenSequence.Append(root.DOScale(targetScale, time).SetEase(ease));

			if (layoutComponent != null || stretchComponent != null)
			{
				// Runs on every tween update. Stretch wins over the layout rebuild, and Stretch's
				// frame check limits it to once per frame.
				tweenSequence.OnUpdate(() =>
				{
					if (stretchComponent != null)
					{
						stretchComponent.Stretch();
					}
					else
					{
						layoutComponent?.Rebuild();
					}
				});
			}

			return tweenSequence;
		}

		// // // INTERNAL METHODS // // //

		private float ConvertPercentageToPixelsWidth(float inputValue, ref float otherSideValue)
		{
			// Clamps both fractions to 0..1. The clamped opposite value is written back through
			// ref.
			if (inputValue < 0f)
			{
				inputValue = 0f;
			}
			else if (inputValue > 1f)
			{
				inputValue = 1f;
			}

			if (otherSideValue < 0f)
			{
				otherSideValue = 0f;
			}
			else if (otherSideValue > 1f)
			{
				otherSideValue = 1f;
			}

			//If both margins from left and right are bigger than what the screen can handle example left:0.5 and right:0.5 are good but left:0.6 right:0.6 are bad
			if (otherSideValue + inputValue > 1f)
			{
				// Splits the excess evenly between the two sides. Only the opposite side's reduced
				// value is stored, while this side's is just used for the result.
				float diferenciaMargenes = (otherSideValue + inputValue) - 1f;
				float margenesAjustados = diferenciaMargenes / 2;
				inputValue = inputValue - margenesAjustados;
				otherSideValue = otherSideValue - margenesAjustados;
			}

			// The result scales the parent's sizeDelta even when fixedWidth is set.
			return _parentRect.sizeDelta.x * inputValue;
		}

		/// <summary>
		/// Same steps as the width version, applied to the parent's height.
		/// </summary>
		private float ConvertPercentageToPixelsHeight(float inputValue, ref float otherSideValue)
		{
			if (inputValue < 0f)
			{
				inputValue = 0f;
			}
			else if (inputValue > 1f)
			{
				inputValue = 1f;
			}

			if (otherSideValue < 0f)
			{
				otherSideValue = 0f;
			}
			else if (otherSideValue > 1f)
			{
				otherSideValue = 1f;
			}

			//If both margins from top and bottom are bigger than what the screen can handle example top:0.5 and bottom:0.5 are good but top:0.6 bottom:0.6 are bad
			if (otherSideValue + inputValue > 1f)
			{
				float diferenciaMargenes = (otherSideValue + inputValue) - 1f;
				float margenesAjustados = diferenciaMargenes / 2;
				inputValue = inputValue - margenesAjustados;
				otherSideValue = otherSideValue - margenesAjustados;
			}

			return _parentRect.sizeDelta.y * inputValue;
		}

	}
}
