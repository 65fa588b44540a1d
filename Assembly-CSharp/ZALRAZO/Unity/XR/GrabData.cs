namespace ZALRAZO.Unity.XR
{
    using System;
    using ZALRAZO.Core.Unity.Validator;
    using UnityEngine;

    /// <summary>
    /// Grab device data.
    /// </summary>
    [Serializable]
    public class GrabData : InteractionMedium
    {
        /// <summary>
        /// The visual indicator of the grab.
        /// </summary>
        [SerializeField, Optional]
        private GameObject _grabIndicator;

        /// <summary>
        /// Gets the grab indicator.
        /// </summary>
        public GameObject grabIndicator
        {
            get
            {
                return _grabIndicator;
            }
        }

        /// <summary>
        /// Backing field for visible.
        /// </summary>
        protected bool _visible = true;

        /// <summary>
        /// If it is visible or not.
        /// </summary>
        public override bool visible
        {
            get
            {
                return _visible;
            }
            set
            {
                // The flag is kept even without an indicator, so visible reflects what was
                // requested.
                _visible = value;
                if (grabIndicator != null)
                {
                    grabIndicator.SetActive(_visible);
                }
            }
        }

        /// <summary>
        /// Update sphere radius.
        /// </summary>
        /// <param name="radius">The update radius.</param>
        public void UpdateGrabRadius(float radius)
        {
            if (grabIndicator != null)
            {
                // The radius is doubled into a diameter, which assumes the indicator mesh is 1
                // unit across at scale 1. For example, radius 0.05 gives scale 0.1.
                float newScale = radius * 2f;
                // The scale is set locally, so any scale on the parent multiplies the visible
                // size.
                grabIndicator.transform.localScale = new Vector3(newScale, newScale, newScale);
            }
        }
    }
}
