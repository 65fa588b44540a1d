/*
 * Sizes this element's height to a share of its canvas height, or to its first child's height when
 * that child is smaller. AsyncInit finds the canvas and the first child that has a RectTransform;
 * if that child carries this same component, it is marked as driven by the parent, stops updating
 * itself and is updated from the parent's UpdateHeight instead. Components not driven by a parent
 * subscribe to their UIScreen's scale update and also retry every frame until a positive height
 * has been recorded.
 */
using ZALRAZO.Unity.XR.UI;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core.Unity.AsyncInit;

namespace ZALRAZO.Unity.UI
{
    /// <summary>
    /// Fits the height of the element to the height of its canvas.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class UILayoutFitCanvasHeight : MonoBehaviour, IAsyncInitable
    {
        /// <summary>
        /// The target height is canvas height × ratio − offset.
        /// </summary>
        public float ratio = 1;
        public float offset;
        [SerializeField]
        private bool _useRootCanvas = true;
        private LayoutElement _layoutElement;
        private Canvas canvas;
        private RectTransform canvasTransform;
        private RectTransform childTransform;

        private RectTransform rectTransform
        {
            get
            {
                if (m_Rect == null)
                    m_Rect = transform as RectTransform;
                return m_Rect;
            }
        }

        [System.NonSerialized]
        private RectTransform m_Rect;

        private UILayoutFitCanvasHeight _childFitCanvasHeight;

        private bool _drivenByParent;
        private UIScreen _uiScreen;
        /// <summary>
        /// -1 means no height has been recorded yet, which keeps Update retrying every frame.
        /// </summary>
        private float _lastHeight = -1;

        public string asyncInitFamily => "003_XR_UI";

        public bool asyncInitDone { get; private set; }
        public event AsyncInitDoneEvent OnAsyncInitDone;

        public void Awake()
        {
            AsyncInitializerManager.Register(this, 1);
        }

        public void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
            if (_uiScreen != null)
            {
                _uiScreen.OnScaleUpdate -= OnScreenScaleUpdate;
            }
        }

        private void OnScreenScaleUpdate()
        {
            UpdateHeight();
        }

        public System.Collections.IEnumerator AsyncInit()
        {
            yield return null;

            _layoutElement = GetComponent<LayoutElement>();

            if (_useRootCanvas)
            {
                canvas = GetComponentInParent<UICanvas>().canvas;
            }
            else
            {
                canvas = GetComponentInParent<Canvas>();
            }

            if (canvas)
            {
                canvasTransform = canvas.GetComponent<RectTransform>();
            }

            // Only the first child that has a RectTransform is used, because the loop stops at it.
            foreach (Transform childs in transform)
            {
                childTransform = childs.GetComponent<RectTransform>();
                if (childTransform)
                {
                    _childFitCanvasHeight = childTransform.GetComponent<UILayoutFitCanvasHeight>();
                    if (_childFitCanvasHeight != null)
                    {
                        // The child then skips its own Update and is resized only through this
                        // component's UpdateHeight.
                        _childFitCanvasHeight._drivenByParent = true;
                    }
                    break;
                }
            }

            asyncInitDone = true;
        }

        private void Update()
        {
            if (!_drivenByParent)
            {
                if (_uiScreen == null)
                {
                    _uiScreen = GetComponentInParent<UIScreen>();
                    // The scale callback is subscribed only once, when the screen is first looked
                    // up, and it is removed when this component is destroyed.
                    _uiScreen.OnScaleUpdate += OnScreenScaleUpdate;
                    UpdateHeight();
                }
                
                // Keeps retrying until a positive height is stored, which covers frames before
                // AsyncInit has found the canvas.
                if (_lastHeight <= 0)
                {
                    UpdateHeight();
                }
            }
        }

        public void UpdateHeight(bool forceRebuild = false)
        {
            // Nothing happens until AsyncInit has found a canvas with a RectTransform.
            if (canvasTransform)
            {
                if (_childFitCanvasHeight != null)
                {
                    // The driven child is updated before this element is measured against it.
                    _childFitCanvasHeight.UpdateHeight(forceRebuild);
                }

                // Example: a 1080-high canvas with ratio 0.5 and offset 40 gives 500.
                float newHeight = canvasTransform.sizeDelta.y * ratio - offset;

                // Changes of one unit or less are ignored unless a rebuild is forced, so small
                // jitter does not resize the element.
                if (forceRebuild || Mathf.Abs(newHeight - _lastHeight) > 1f)
                {
                    // A child that is positive in height and shorter than the target wins, so the
                    // element shrinks to its content; otherwise the target is used.
                    if (childTransform != null && childTransform.sizeDelta.y < newHeight && childTransform.sizeDelta.y > 0)
                    {
                        // The height goes to LayoutElement.minHeight when a layout group is in
                        // charge, and straight to sizeDelta otherwise.
                        if (_layoutElement != null && !_layoutElement.ignoreLayout)
                        {
                            _layoutElement.minHeight = childTransform.sizeDelta.y;
                        }
                        else
                        {
                            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, childTransform.sizeDelta.y);
                        }
                    }
                    else 
                    {
                        if (_layoutElement != null && !_layoutElement.ignoreLayout)
                        {
                            _layoutElement.minHeight = newHeight;
                        }
                        else
                        {
                            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, newHeight);
                        }
                    }

                    // Only the computed target is recorded, not the child height that may have
                    // been applied, and a non-positive target is not stored.
                    if (newHeight > 0)
                    {
                        _lastHeight = newHeight;
                    } 
                }
            }
        }
    }
}
