/*
 * Keeps the serialized ray and grab settings for one controller side and exposes shared
 * visibility, color and controller display state over them. The side is fixed by the constructor.
 */
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR.UserInventory;
using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [Serializable]
    public class VisualRayBase : IVisualRay
    {
        [Optional]
        [SerializeField]
        Color _defaultColor = Color.white;

        [SerializeField]
        RayData _ray;

        [SerializeField]
        GrabData _grab;

        protected bool _controllerVisible = true;
        protected float _controllerScale = 1f;

        /// <summary>
        /// Null when no override has been set.
        /// </summary>
        protected Color? _overridenColor = null;
        public Side side { get; private set; }

        public VisualRayBase(Side side)
        {
            this.side = side;
        }

        public virtual bool visible
        {
            get
            {
                // Visible if either part is both enabled and visible.
                return _ray.visible && _ray.enabled || _grab.visible && _grab.enabled;
            }
            set
            {
                // Setting only touches enabled parts, whereas SetRayVisible and SetGrabVisible
                // change visibility whether or not the part is enabled.
                if(_ray.enabled)
                    _ray.visible = value;
                if (_grab.enabled)
                    _grab.visible = value;
            }
        }

        public Color defaultColor { get { return _defaultColor; } }

        public RayData ray { get { return _ray; } }
        public virtual void SetRayVisible(bool visible)
        {
            _ray.visible = visible;
        }

        public GrabData grab { get { return _grab; } }
        public virtual void SetGrabVisible(bool visible)
        {
            _grab.visible = visible;
        }

        /// <summary>
        /// Sets both parts to the same color but reads it back from the ray only.
        /// </summary>
        public virtual Color color { get { return _ray.color; } set { _ray.color = value; _grab.color = value; } }

        public virtual bool controllerVisible { get { return _controllerVisible; } set { _controllerVisible = value; } }
        public virtual float controllerScale { get { return _controllerScale; } set { _controllerScale = value; } }

        public Color? overridenColor { get { return _overridenColor; } set { _overridenColor= value; } }
    }
}
