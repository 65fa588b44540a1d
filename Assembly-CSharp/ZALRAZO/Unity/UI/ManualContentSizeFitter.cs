/*
 * Resizes its own RectTransform on each axis to the min or preferred size that LayoutUtility
 * reports, chosen per axis by a FitMode. Unity's layout rebuild calls SetLayoutHorizontal and then
 * SetLayoutVertical, and both go through HandleSelfFittingAlongAxis. Changing a fit mode,
 * enabling, disabling or a change in the rect's dimensions all go through SetDirty, which marks
 * the rect for rebuild and logs through a static logger fetched on first use. The
 * DrivenRectTransformTracker is shared by both passes and only registers entries while no prefab
 * stage is active.
 */
using System;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Log;


using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ILogger = ZALRAZO.Core.Utils.Log.ILogger;

namespace ZALRAZO.Unity.UI
{
    [ExecuteAlways, RequireComponent(typeof(RectTransform))]
    public class ManualContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        /// <summary>
        /// Unconstrained leaves the axis alone; MinSize and PreferredSize pick which LayoutUtility
        /// size the axis is set to.
        /// </summary>
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        /// <summary>
        /// SetStruct returns true only when the stored mode actually changes, so assigning the
        /// current mode does not mark a rebuild.
        /// </summary>
        public FitMode horizontalFit { get { return m_HorizontalFit; } set { if (SetPropertyUtility.SetStruct(ref m_HorizontalFit, value)) { SetDirty(); } } }

        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;
        public FitMode verticalFit { get { return m_VerticalFit; } set { if (SetPropertyUtility.SetStruct(ref m_VerticalFit, value)) { SetDirty(); } } }

        [NonSerialized]
        private RectTransform m_Rect;
        /// <summary>
        /// Fetched once and cached; RequireComponent guarantees the GameObject has one.
        /// </summary>
        private RectTransform rectTransform
        {
            get
            {
                if (m_Rect == null)
                    m_Rect = GetComponent<RectTransform>();
                return m_Rect;
            }
        }

        /// <summary>
        /// Shows the driven sizeDelta axes as controlled in the editor; emptied on disable and at
        /// the start of every horizontal pass.
        /// </summary>
        private DrivenRectTransformTracker m_Tracker;
        protected ManualContentSizeFitter() {}

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            m_Tracker.Clear();
            // force skips the IsActive check in SetDirty, which would otherwise drop the rebuild
            // while the component is being disabled.
            SetDirty(true);
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            SetDirty();
        }

        /// <summary>
        /// False while a prefab stage is open, so no driven properties are registered there, though
        /// sizes are still written.
        /// </summary>
        public bool isRectTransformTrackerActive => !EditorUtils.prefabStageActive;

        private void HandleSelfFittingAlongAxis(int axis)
        {
            // Axis 0 is horizontal and 1 is vertical, matching the RectTransform.Axis cast used
            // below.
            FitMode fitting = (axis == 0 ? horizontalFit : verticalFit);
            if (fitting == FitMode.Unconstrained)
            {
                // Keep a reference to the tracked transform, but don't control its properties:
                if (isRectTransformTrackerActive)
                    m_Tracker.Add(this, rectTransform, DrivenTransformProperties.None);
                return;
            }

            if (isRectTransformTrackerActive)
                m_Tracker.Add(this, rectTransform, (axis == 0 ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY));

            // Set size to min or preferred size
            float currSize = axis == 0 ? rectTransform.sizeDelta.x : rectTransform.sizeDelta.y;
            float newSize = fitting == FitMode.MinSize ? LayoutUtility.GetMinSize(rectTransform, axis) : LayoutUtility.GetPreferredSize(rectTransform, axis);
            // Writes only when the size differs and the rect still exists, so an equal size causes
            // no extra write.
            if (newSize != currSize && !rectTransform.IsComponentDestroyed())
                rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, newSize);
        }

        public virtual void SetLayoutHorizontal()
        {
            // Cleared only here because the horizontal pass always runs first; clearing in the
            // vertical pass would drop the X entry added here.
            m_Tracker.Clear();
            HandleSelfFittingAlongAxis(0);
        }

        public virtual void SetLayoutVertical()
        {
            HandleSelfFittingAlongAxis(1);
        }

        /// <summary>
        /// Does nothing on an inactive component unless force is set.
        /// </summary>
        protected void SetDirty(bool force = false)
        {
            if (!force && !IsActive())
                return;

            logger?.Info(nameof(SetDirty), this);
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        private static ILogger _logger;
        /// <summary>
        /// Stays null and is looked up again on every access until an ILogging is registered;
        /// SetDirty uses ?. so logging is optional.
        /// </summary>
        public static ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    var logging = Implementator.Get<ILogging>();
                    if (logging != null)
                        _logger = logging.Get("UnityLogger", "UI_FITTER");
                }
                return _logger;
            }
        }
    }
}
