/*
 * Sizes and positions a RectTransform as one cell of a row-by-column grid over its parent canvas,
 * and can auto-scale it against a reference resolution. Init or OnValidate must first resolve the
 * canvas, scaler and RectTransform, because the other members read them. Each LateUpdate runs
 * UpdateLayout, which recomputes scale while the canvas group is visible, then cell size and
 * position, and raises OnScaleUpdate only when that size changes.
 */
using System;
using System.Linq;
using ZALRAZO.Core;
using ZALRAZO.Core.Extensions;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.Utils;
using UnityEngine;
using UnityEngine.UI;
using static ZALRAZO.Core.Unity.PlayMode;

namespace ZALRAZO.Unity.UI
{
    /// <summary>
    /// Edit-mode execution lets LateUpdate, and with it UpdateLayout, run in the editor outside
    /// play mode too.
    /// </summary>
    [ExecuteInEditMode]
    public class UIScreen : CoreMonoBehaviour
    {
        /// <summary>
        /// Handler exceptions are caught and logged, so a failing subscriber does not stop the
        /// layout pass.
        /// </summary>
        public event EmptyEvent OnScaleUpdate;

        public bool autoScaleInBuild = true;
        public bool autoScaleInEditor = false;
        public Vector2 autoScaleReference = new Vector2(1920, 1080);
        [SerializeField] [Optional] private Transform _overrideParentTransform;
        /// <summary>
        /// Falls back to this object's own transform when IsComponentDestroyed reports the
        /// serialized reference as destroyed.
        /// </summary>
        public UnityEngine.Transform overrideParentTransform => _overrideParentTransform.IsComponentDestroyed() ? transform : _overrideParentTransform;
        /// <summary>
        /// A min of 1 stops auto-scaling from going below 1, and a max of 0 leaves the upper clamp
        /// off, because UpdateLayout clamps only against positive bounds.
        /// </summary>
        public FloatValueRange scale = new FloatValueRange() { value = 1, min = 1, max = 0 };
        /// <summary>
        /// Multiplied by scale.value to give the canvas scaler's dynamicPixelsPerUnit; for example,
        /// scale 1.5 with ratio 2 gives 3.
        /// </summary>
        public float dynamicPixelsPerUnitScaleRatio = 2f;
        /// <summary>
        /// Grid size and this screen's 1-based cell within it; OnValidate_Internal keeps counts at
        /// least 1 and positions within 1..count.
        /// </summary>
        public int row = 1;
        public int column = 1;
        public int rowPosition = 1;
        public int columnPosition = 1;
        public Canvas canvas { get; private set; }
        public CanvasGroup canvasGroup { get; private set; }
        public CanvasScaler canvasScaler { get; private set; }
        /// <summary>
        /// Static, so the context-menu toggle switches every UIScreen at once between grid cells
        /// and the full canvas.
        /// </summary>
        private static bool _ignoreLayout = false;
        private RectTransform _rectTransform;
        private RectTransform _center;
        /// <summary>
        /// -1 acts as a sentinel, so the first UpdateLayout, and the first one after OnDisable,
        /// always sees a size change.
        /// </summary>
        private float _lastScreenWidth = -1;
        private float _lastScreenHeight = -1;
        public RectTransform center
        {
            get
            {
                // Built lazily as a child that stretches to fill this screen; it reads
                // _rectTransform, so Init or OnValidate must have run first.
                if (_center == null)
                {
                    var go = new GameObject("UIScreen.Center");
                    _center = go.AddComponent<RectTransform>();
                    _center.SetParentResetLocals(_rectTransform);
                    _center.anchorMin = Vector2.zero;
                    _center.anchorMax = Vector2.one;
                    _center.sizeDelta = Vector2.zero;
                    _center.anchoredPosition = Vector2.zero;
                }
                return _center;
            }
        }

        public void Init()
        {
            // Takes the first Canvas found on this object or its parents, inactive ones included;
            // the group and scaler must sit on that same object.
            canvas = gameObject.GetComponentsInParent<Canvas>(true).FirstOrDefault();
            canvasGroup = canvas.gameObject.GetComponent<CanvasGroup>();
            canvasScaler = canvas.gameObject.GetComponent<CanvasScaler>();
            _rectTransform = transform as RectTransform;
            OnValidate_Internal();
        }

        private void UpdateScale()
        {
            // A non-positive scale is reset to 1 without touching localScale in this call, and a
            // later call applies it.
            if (scale.value > 0)
            {
                var finalScale = Vector3.one * scale.value;
                if (!_rectTransform.localScale.EqualsTo(finalScale))
                {
                    _rectTransform.localScale = finalScale;
                }
            }
            else
            {
                scale.value = 1;
            }

            var calculatedPixelsPerUnit = scale.value * dynamicPixelsPerUnitScaleRatio;
            if (!Mathf.Approximately(canvasScaler.dynamicPixelsPerUnit, calculatedPixelsPerUnit))
            {
                canvasScaler.dynamicPixelsPerUnit = calculatedPixelsPerUnit;
            }
        }

        [ContextMenu("Ignore Layout")]
        private void IgnoreLayout()
        {
            _ignoreLayout = !_ignoreLayout;
        }

        public float canvasWidth => (canvas.transform as RectTransform).sizeDelta.x;
        public float canvasHeight => (canvas.transform as RectTransform).sizeDelta.y;

        public float GetWidthRatio()
        {
            return _ignoreLayout ? 1f : 1f / column;
        }

        public float GetHeightRatio()
        {
            return _ignoreLayout ? 1f : 1f / row;
        }

        public float GetScreenWidth(bool ignoreScale = false)
        {
            float width = 0f;
            if (EditorUtils.prefabStageActive)
            {
                // In the prefab editing stage, a fixed 1280 by 720 is returned instead of a canvas
                // measurement.
                width = 1280f;
            }
            else
            {
                // The canvas width is split by column and rounded, then divided by the local scale
                // so the scaled result still spans one cell; for example, canvas 1920 with 2
                // columns gives 960, and scale 1.5 turns that into 640.
                width = _ignoreLayout ? Mathf.Round(canvasWidth) : Mathf.Round(canvasWidth / column);
                if (!ignoreScale)
                {
                    width /= _rectTransform.localScale.x;
                }
            }

            return width;
        }

        public float GetScreenHeight(bool ignoreScale = false)
        {
            float height;
            if (EditorUtils.prefabStageActive)
            {
                height = 720f;
            }
            else
            {
                height = _ignoreLayout ? Mathf.Round(canvasHeight) : Mathf.Round(canvasHeight / row);
                if (!ignoreScale)
                {
                    height /= _rectTransform.localScale.y;
                }
            }
            return height;
        }

        private void LateUpdate()
        {
            UpdateLayout();
        }

        public void UpdateLayout()
        {
            // Nothing is recomputed while the canvas group is hidden; in the editor outside play
            // mode, the else branch only re-resolves references.
            if (UIUtils.IsCanvasGroupVisible(canvasGroup, false))
            {
                if (!EditorUtils.prefabStageActive)
                {
                    if (application.isPlaying)
                    {
                        if ((autoScaleInEditor && isEditor) || (autoScaleInBuild && !isEditor))
                        {
                            // Fits the unscaled cell inside the reference by the smaller ratio: a
                            // 3840x1080 cell against 1920x1080 gives min(2, 1) = 1, which is then
                            // clamped by scale.min and scale.max when they are positive.
                            var autoScaleX = GetScreenWidth(true) / autoScaleReference.x;
                            var autoScaleY = GetScreenHeight(true) / autoScaleReference.y;
                            scale.value = Mathf.Min(autoScaleX, autoScaleY);
                            if (scale.min > 0 && scale.value < scale.min)
                            {
                                scale.value = scale.min;
                            }
                            if (scale.max > 0 && scale.value > scale.max)
                            {
                                scale.value = scale.max;
                            }

                            UpdateScale();
                        }
                    }

                    var newScreenWidth = GetScreenWidth();
                    var newScreenHeight = GetScreenHeight();

                    if (_lastScreenWidth != newScreenWidth || _lastScreenHeight != newScreenHeight)
                    {
                        _lastScreenWidth = newScreenWidth;
                        _lastScreenHeight = newScreenHeight;
                        _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newScreenWidth);
                        _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newScreenHeight);

                        var pos = _rectTransform.localPosition;
                        // Starts at minus half the canvas size and adds one cell per position
                        // step; for example, width 1920 with 2 columns and columnPosition 2 gives
                        // -960 + 960 = 0, and rowPosition 1 gets the lowest y.
                        pos.x = -canvasWidth / 2 + (columnPosition - 1) * canvasWidth / column;
                        pos.y = -canvasHeight / 2 + (rowPosition - 1) * canvasHeight / row;
                        _rectTransform.localPosition = pos;
                        try
                        {
                            OnScaleUpdate?.Invoke();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
            }
            else if (isEditor && !application.isPlaying)
            {
                canvas = gameObject.GetComponentsInParent<Canvas>(true).FirstOrDefault();
                canvasGroup = canvas.gameObject.GetComponent<CanvasGroup>();
                canvasScaler = canvas.gameObject.GetComponent<CanvasScaler>();
                _rectTransform = transform as RectTransform;
            }
        }

        public void OnEnable()
        {
            OnValidate();
        }

        private void OnDisable()
        {
            if (_rectTransform != null)
            {
                _rectTransform.anchoredPosition = Vector2.zero;
                _rectTransform.sizeDelta = Vector2.zero;
                // Resetting the remembered size makes the next UpdateLayout reapply size and
                // position after re-enabling.
                _lastScreenWidth = -1;
                _lastScreenHeight = -1;
            }
        }

        private void OnValidate()
        {
            // Acts only in play mode outside the prefab stage, refreshing the transform, canvas
            // and scaler that UpdateScale reads before validation.
            if (!EditorUtils.prefabStageActive)
            {
                if (application.isPlaying)
                {
                    _rectTransform = transform as RectTransform;
                    canvas = gameObject.GetComponentsInParent<Canvas>(true).FirstOrDefault();
                    canvasScaler = canvas.gameObject.GetComponent<CanvasScaler>();
                    OnValidate_Internal();
                }
            }
        }

        private void OnValidate_Internal()
        {
            if (row < 1)
            {
                row = 1;
            }
            if (rowPosition < 1)
            {
                rowPosition = 1;
            }
            else if (rowPosition > row)
            {
                rowPosition = row;
            }
            if (column < 1)
            {
                column = 1;
            }
            if (columnPosition < 1)
            {
                columnPosition = 1;
            }
            else if (columnPosition > column)
            {
                columnPosition = column;
            }

            UpdateScale();
        }
    }
}
