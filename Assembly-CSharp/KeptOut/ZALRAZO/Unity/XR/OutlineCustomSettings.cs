/*
 * Holds per-object outline values set in the inspector and exposes them read-only; width, child
 * inclusion, mode and color each come with a useDevice flag, all defaulting to true, kept beside
 * the custom value.
 */
using UnityEngine;


namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Used to customize, per user setting, the target's outline settings.<br></br>
    /// /!\ Set false for <c>enabled</c> or detach the component to deactivate customization.
    /// </summary>
    public class OutlineCustomSettings : MonoBehaviour
    {
        public bool useDeviceWidth
        {
            get
            {
                return _useDeviceWidth;
            }
        }
        /// <summary>
        /// Pairs with width: the flag and the custom value are separate serialized fields.
        /// </summary>
        [SerializeField]
        private bool _useDeviceWidth = true;

        public float width
        {
            get
            {
                return _width;
            }
        }
        /// <summary>
        /// The inspector slider limits width to 0–10; the default sits at the upper bound.
        /// </summary>
        [SerializeField, Range(0.0f, 10.0f)]
        private float _width = 10f;


        public bool useDeviceIncludeChildren
        {
            get
            {
                return _useDeviceIncludeChildren;
            }
        }
        [SerializeField]
        private bool _useDeviceIncludeChildren = true;

        public bool includeChildren
        {
            get
            {
                return _includeChildren;
            }
        }
        [SerializeField]
        private bool _includeChildren = true;



        public bool useDeviceMode
        {
            get
            {
                return _useDeviceMode;
            }
        }
        [SerializeField]
        private bool _useDeviceMode = true;

        public Outline.Mode mode
        {
            get
            {
                return _mode;
            }
        }
        /// <summary>
        /// Left uninitialised, so it starts at the enum's zero value.
        /// </summary>
        [SerializeField]
        private Outline.Mode _mode;



        public bool useDeviceColor
        {
            get
            {
                return _useDeviceColor;
            }
        }
        [SerializeField]
        private bool _useDeviceColor = true;

        public Color color
        {
            get
            {
                return _color;
            }
        }
        /// <summary>
        /// Left uninitialised, so it starts as transparent black, all channels 0, until set in the
        /// inspector.
        /// </summary>
        [SerializeField]
        private Color _color;
    }
}
