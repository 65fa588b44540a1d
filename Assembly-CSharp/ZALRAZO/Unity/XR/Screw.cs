/*
 * Makes a target that answers pointer events only for devices passing screwdriver validation, and
 * turns down every direct interaction by returning false.
 */
using UnityEngine;
using ZALRAZO.Unity;
using ZALRAZO.Core.Utils.JSON;

namespace ZALRAZO.Unity.XR {
    [AddComponentMenu("ZALRAZO/Target/Screw [ITargetScrewdriver]")]
    public class Screw : TargetBase, ITargetScrewdriver {
        public enum State {
            screwed,
            unscrewed
        }

        public Vector3 localOffsetDirection = Vector3.forward;
        public float oneTurnOffset = 0f;

        public override bool OnPointer(PointerEvent pointer, IUserDevice userDevice) {
            var right = false;

            // Since right starts false, the result is just the screwdriver validation.
            return right |= Target.ValidateDevice(this, typeof(ITargetScrewdriver), userDevice);
        }

        protected override bool DoInteract(IUserDevice userDevice) {
            return false;
        }
    }
}
