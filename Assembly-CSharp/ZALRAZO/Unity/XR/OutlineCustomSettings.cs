/*
 * Holds inspector-set outline settings for one object and exposes them through read-only
 * properties. Width, child inclusion, mode and color each come with a useDevice flag that defaults
 * to true, alongside a noOutline flag that defaults to false. This component only stores the
 * values; the code that reads them decides how the flags choose between these values and others.
 */
using UnityEngine;

using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    public class OutlineCustomSettings : CoreMonoBehaviour
    {

        [SerializeField] private bool _noOutline;
        public bool noOutline
        {
            get
            {
                return _noOutline;
            }
        }

        [SerializeField] private bool _useDeviceWidth = true;
        /// <summary>
        /// The 0–10 Range limits only what the inspector allows. The default width is 10.
        /// </summary>
        [SerializeField, Range(0f,10f)] private float _width = 10f;

        public bool useDeviceWidth
        {
            get
            {
                return _useDeviceWidth;
            }
        }
        public float width
        {
            get
            {
                return _width;
            }
        }

        [SerializeField] private bool _useDeviceIncludeChildren = true;
        [SerializeField] private bool _includeChildren = true;
        public bool useDeviceIncludeChildren
        {
            get
            {
                return _useDeviceIncludeChildren;
            }
        }
        public bool includeChildren
        {
            get
            {
                return _includeChildren;
            }
        }

        [SerializeField] private bool _useDeviceMode = true;
        /// <summary>
        /// Unless set in the inspector, mode is the enum's zero value and color is fully
        /// transparent black.
        /// </summary>
        [SerializeField] private OutlineMode _mode;
        public bool useDeviceMode
        {
            get
            {
                return _useDeviceMode;
            }
        }
        public OutlineMode mode
        {
            get
            {
                return _mode;
            }
        }

        [SerializeField] private bool _useDeviceColor = true;
        [SerializeField] private Color _color;
        public bool useDeviceColor
        {
            get
            {
                return _useDeviceColor;
            }
        }
        public Color color
        {
            get
            {
                return _color;
            }
        }
    }
}
