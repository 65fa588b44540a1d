/*
 * Declares a per-side visual ray with ray and grab data, colors, controller visibility and scale,
 * and an animation update.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public interface IUserVisualRay
    {
        Side side { get; }

        RayData ray { get; }
        GrabData grab { get; }

        Color defaultColor { get; }

        Color color { get; set; }
        /// <summary>
        /// Nullable, unlike color and defaultColor.
        /// </summary>
        Color? overridenColor { get; set; }

        bool controllerVisible { get; set; }

        float controllerScale { get; set; }

        bool visible { get; set; }

        void SetRayVisible(bool visible);
        void SetGrabVisible(bool visible);

        void UpdateAnimation();
    }
}
