/*
 * Lets the user pick up the object that holds this target with Select, using a serialized
 * Grabable. AsyncInit caches the component of type T and sets grabs to hide the controller but
 * keep the ray. ReplayUpdate then runs the Grabable's hold-to-release timer every tick, once init
 * is done and the linked device reports targeterReady.
 */
using System.Collections;
using UnityEngine;

namespace ZALRAZO.Unity.XR {
    public abstract class TargetDeviceGrab<T> : TargetDefault, ITargetGrabable where T : DeviceBaseLowLevel {
        [SerializeField]
        private Grabable _grabable;

        protected T _linkedDevice;
        public IGrabable grabable { get { return _grabable; } }

        public override IEnumerator AsyncInit () {

            _linkedDevice = GetComponent<T>();

            _grabable.hideControllerOnGrab = true;
            _grabable.hideRayOnGrab = false;

            yield return base.AsyncInit();
        }

        protected override bool DoInteract(IUserDevice userDevice) {
            bool interacted = false;
            // Ignores Select while a hold-to-release is in progress, so a press during release
            // cannot start a new grab.
            if (userDevice.input.IsButtonDown(ButtonID.Select) && !grabable.releaseTimerRunning) {
                IUser user = userDevice.activeUser;
                if(_grabable.Grab(this, userDevice)) {
                    user.SetRayVisible(userDevice.side, true);
                    user.SetGrabVisible(userDevice.side,user.useGrab);
                    interacted = true;
				}
            }
            return interacted;
        }

        public override void ReplayUpdate () {
            if (this.asyncInitDone && _linkedDevice.targeterReady){
                _grabable.DoReleaseUpdate(this);
                base.ReplayUpdate();
            }            
        }

    }
}
