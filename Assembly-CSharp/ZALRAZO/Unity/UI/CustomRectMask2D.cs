#nullable enable
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.UI
{
    /// <summary>
    /// A 2D rectangular mask that allows for clipping / masking of areas outside the mask.
    /// </summary>
    /// <remarks>
    /// Unlike the standard Mask (which uses the Stencil Buffer), the RectMask2D.cs works by clipping.
    /// This has some advantages of being faster than stencil masking, and also works with group transparency.
    /// The downside is that it only works for axis aligned rectangles, and may cut content in half if slightly outside the mask bounds.
    ///
    /// Exceptions:
    ///  This component is not agnostic to the presence of different Canvasses.
    ///  If a Graphic has a different Canvas as a parent, it will not be properly clipped.
    /// </remarks>
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class CustomRectMask2D : RectMask2D
    {
        [NonSerialized]
        private Canvas _canvas;
        [NonSerialized]
        private CanvasGroup _canvasGroup;

        /// <summary>
        /// Cached nearest canvas; cleared when the hierarchy changes.
        /// </summary>
        private Canvas canvas
        {
            get
            {
                if (_canvas == null)
                {
                    _canvas = GetComponentInParent<Canvas>();
                }
                return _canvas;
            }
        }

        /// <summary>
        /// Cached nearest canvas group; cleared when groups change, so a lookup result stays valid.
        /// </summary>
        private CanvasGroup canvasGroup
        {
            get
            {
                if (_canvasGroup == null)
                {
                    _canvasGroup = GetComponentInParent<CanvasGroup>();
                }
                return _canvasGroup;
            }
        }

        protected CustomRectMask2D()
        {
        }

        protected override void OnCanvasGroupChanged()
        {
            // Cleared before base so base and later clipping see the new group.
            _canvasGroup = null;
            base.OnCanvasGroupChanged();
        }

        protected override void OnCanvasHierarchyChanged()
        {
            _canvas = null;
            base.OnCanvasHierarchyChanged();
        }

        /// <summary>
        /// Skips clipping when inactive, without an enabled canvas, or inside a group that is not
        /// visible, saving work on hidden UI.
        /// </summary>
        public override void PerformClipping()
        {
            if (!this.IsActive())
            {
                return;
            }
            if (canvas == null || !canvas.enabled)
            {
                return;
            }
            if (!UIUtils.IsCanvasGroupVisible(canvasGroup, false))
            {
                return;
            }
            base.PerformClipping();
        }
    }
}
