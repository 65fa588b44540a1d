using UnityEngine;
using ZALRAZO.Unity;
using ZALRAZO.Utils.JSON;
using ZALRAZO.XR.Core.Interfaces.Events;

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

            return right |= this.ValidateDevice(typeof(ITargetScrewdriver), userDevice);
        }

        public override void OnInteract(IUserDevice userDevice) {
            
        }
    }
}
