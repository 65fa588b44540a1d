/*
 * A concrete event target that gates the base event handling behind Target's validation for
 * ITargetDefault. A pointer event that passes runs the listeners and returns true.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Target/Target with Unity Events (TargetDefaultEvent) [ITargetDefault]")]
    public class TargetDefaultEvent : TargetBaseEvent, ITargetDefault
    {
        public override bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            if (Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice))
            {
                base.OnPointer(pointer, userDevice);
                return true;
            }

            return false;
        }

        protected override bool DoInteract(IUserDevice userDevice)
        {
            // When device validation fails, the base is never called, so no UnityEvent fires and
            // false is returned.
            return Target.ValidateDevice(this, typeof(ITargetDefault), userDevice) && base.DoInteract(userDevice);
        }
    }
}
