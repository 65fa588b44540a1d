/*
 * Serializable visual state for one side's pointer, made of a ray part and a grab part. Visibility
 * and color setters fan out to both parts.
 */
using System;
using UnityEngine;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Validator;

namespace ZALRAZO.Unity.XR
{
    [Serializable]
    public class VisualRayBase : IUserVisualRay
    {
        [SerializeField] private RayData _ray;
        [SerializeField] private GrabData _grab;

        [Optional, SerializeField] private Color _defaultColor = Color.white;
        protected bool _controllerVisible = true;
        protected float _controllerScale = 1f;
        protected Color? _overridenColor = null;

        public Side side { get; private set; }
        /// <summary>
        /// Reads as visible when either enabled part is visible. Writing changes only the enabled
        /// parts.
        /// </summary>
        public virtual bool visible { get => ray.visible && ray.enabled || grab.visible && grab.enabled; set { if (ray.enabled) ray.visible = value; if (grab.enabled) grab.visible = value; } }
        public Color defaultColor => _defaultColor;

        public virtual RayData ray => _ray;
        public virtual void SetRayVisible(bool visible) { _ray.visible = visible; }

        public GrabData grab => _grab;
        public virtual void SetGrabVisible(bool visible) { _grab.visible = visible; }

        /// <summary>
        /// Reads the color from the ray, or white when there is no ray. Writing sets both the ray
        /// and the grab color.
        /// </summary>
        public virtual Color color { get => ray != null ? ray.color : Color.white; set { if (ray != null) ray.color = value; if (grab != null) grab.color = value; } }
        public virtual bool controllerVisible { get => _controllerVisible; set => _controllerVisible = value; }
        public virtual float controllerScale { get => _controllerScale; set => _controllerScale = value; }

        public Color? overridenColor { get => _overridenColor; set => _overridenColor = value; }

        public VisualRayBase(Side side)
        {
            this.side = side;
        }

        /// <summary>
        /// Call after changing overridenColor: the ray animates while an override is set and stops
        /// otherwise.
        /// </summary>
        public void UpdateAnimation()
        {
            if (ray != null)
            {
                if (overridenColor == null) ray.StopAnimation();
                else ray.Animate();
            }
        }
    }
}
