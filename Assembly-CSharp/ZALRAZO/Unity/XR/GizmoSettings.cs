namespace ZALRAZO.Unity.XR
{
    using UnityEngine;

    /// <summary>
    /// Gizmo drawing settings.
    /// </summary>
    public class GizmoSettings
    {
        /// <summary>
        /// Whether the gizmo is selected.
        /// </summary>
        public bool selected;

        /// <summary>
        /// Click indicator color.
        /// </summary>
        public Color clickColor;

        /// <summary>
        /// Grab indicator color.
        /// </summary>
        public Color grabColor;

        /// <summary>
        /// If you want to draw click gizmos.
        /// </summary>
        public bool drawClick = true;

        /// <summary>
        /// If you want to draw grab gizmos.
        /// </summary>
        public bool drawGrab = true;

        /// <summary>
        /// Initialize settings.
        /// </summary>
        public GizmoSettings ()
        {
            // Opaque orange, so grab gizmos stand apart from the red click gizmos.
            grabColor = new Color(1f, 0.5f, 0, 1);
            clickColor = Color.red;
        }
    }
}
