using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR {
    /// <summary>
    /// A device for XR is in charge of allowing an interaction with the world for a XRUser. It does not take care of the input.
    /// 
    /// 	•	Device: x, y, z, distance, item, hand, *input, *output, highlighting material.
    /// 
    /// 	•	Events: Activate (button X), Enter (enter item), Leave (leave item), OnInput ...
    /// 
    /// A Device is in charge of providing a way to interact with the world.
    /// We shall keep the x, y, z, distance, item, hand, highlighting material.
    /// input and output might be kept into a sub-device (input device controler, image visualization device (on-screen or 3D?)) - for now not clear.
    /// </summary>
    [AddComponentMenu("ZALRAZO/Devices/Handler (DeviceHandler)")]
    public class DeviceHandler : DeviceBase {

        [Header("Handler Settings")]
        public bool reorient = true; // false if we want to keep the horyzon line when grabbing an item
        public float minForce = 500f;
        public float maxForce = 5000f;
        public float forceChargePerSec = 500f;
        public float updateVelocityTime = 0.02f;

        ReplayData<FrameData> data = new ReplayData<FrameData>();

        private ITargetHandler _target = null;

        /// <summary>
        /// Velocity is sampled at most every updateVelocityTime seconds to smooth out per-frame
        /// jitter.
        /// </summary>
        private float velocityTime = 0;

        private Vector3 lastPosition;
        private Vector3 currentVelocity;

        private float currentForce;

        private float chargingTime;
        public float chargingMinTime = 0.5f;

        protected override void ClearTargets () {
            target = null;
        }

        public override List<Type> targetTypes {
            get {
                if(_targetTypes == null) {
                    _targetTypes = new List<Type> { typeof(ITargetHandler) };
                }
                return _targetTypes;
            }
        }

        ITargetHandler target {
            get {
                //IGameObjectHelper.IsDestroyed is inconrporated in the operator `==` of the unity object
                return _target;
            }
            set {
                if (_target != value) {
                    _target = value;
                }
            }
        }

        public override Highlight.Color highlightColor {
            get { return Highlight.Color.White; }
            set { }
        }

        void Update() {
            if (asyncInitDone) {
                // Point the child object to match the horizon line
                // the player is in control of the device on the z axis. 
                // reorient allow us to keep the horyzon line while doing n360 degrees movement
                // if false, the object will keep this transform
                if(!IGameObjectHelper.IsDestroyed(activeUser) && reorient) {
                    // Lerp by deltaTime covers only a fraction of the gap each frame, so the
                    // device settles gradually.
                    transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(Vector3.up), Time.deltaTime);
                }

                UpdateVelocity();
            }
        }

        private void UpdateVelocity() {
            // Example: moving 0.1 units over a 0.025 s window gives a speed of 4 units per second.
            float deltaTime = Time.timeSinceLevelLoad - velocityTime;
            if (deltaTime > updateVelocityTime) {
                currentVelocity = (transform.position - lastPosition) / deltaTime;
                lastPosition = transform.position;
                velocityTime = Time.timeSinceLevelLoad;
            }
        }

        #region Record and Replay

        public override void ReplayUpdateRecording() {
            // Same check as targeterReady, plus a locked target is not replaced.
            if (active && !IGameObjectHelper.IsDestroyed(activeUser) && !activeUser.locked && input.active && targetLocked == false) {
                target = RaycastWith<ITargetHandler>();
            }
        }
        public override void ReplayUpdateReplaying() {
            if (data.lastFrameLoaded) {
                target = ReplayManager.GetOrCreateInstance().GetReplayObjectComponent<ITargetHandler>(data.fd1.target);
            }
        }

        public override void ReplayUpdate() {
            if (targeterReady) {
                if (target != null) {
                    target.OnInteract(this);
                }

                // Pressing starts a charge at minForce; chargingTime 0 means no charge is running.
                if(input.buttonDown.Contains(ButtonID.Trigger)) {
                    currentForce = minForce;
                    chargingTime = Time.timeSinceLevelLoad;
                }
                if(chargingTime > 0) {
                    // Force only builds after chargingMinTime; example, 1 s held beyond that adds
                    // 500 from 500, reaching 1000.
                    if (input.buttonPressed.Contains(ButtonID.Trigger) && Time.timeSinceLevelLoad - chargingTime >= chargingMinTime) {
                        if (currentForce < maxForce) {
                            currentForce += forceChargePerSec * Time.deltaTime;
                        } else {
                            currentForce = maxForce;
                        }
                    }
                    if (input.buttonUp.Contains(ButtonID.Trigger)) {
                        // Throw direction comes from the click ray of this device's own side.
                        Vector3 direction = GetRay(side, RaycastPass.Click).direction;
                        // try to release the item
                        activeUser.Release(gameObject);
                        Rigidbody r =  gameObject.GetComponent<Rigidbody>();
                        if (r) {
                            // A quick tap throws with the hand's tracked velocity; a long hold
                            // applies the charged force instead.
                            if (Time.timeSinceLevelLoad - chargingTime < chargingMinTime) {
                                r.velocity = currentVelocity;
                            } else {
                                r.AddForce(direction * currentForce);
                            }
                        }
                        chargingTime = 0;
                    }
                }

                // The options button drops the item with the hand's velocity, cancelling any
                // charge.
                if(input != null && input.buttonUp.Contains(ButtonID.Options)) {
                    // try to release the item
                    activeUser.Release(gameObject);
                    Rigidbody r = gameObject.GetComponent<Rigidbody>();
                    if (r) {
                        r.velocity = currentVelocity;
                    }
                    chargingTime = 0;
                }
            } else if (chargingTime > 0 ) {
                chargingTime = 0;
            }
        }

        public override void SaveData (long tick, long subtick) {
            FrameData fd = new FrameData();
            fd.target = ReplayManager.GetOrCreateInstance().GetReplayUniqueId(target);
            data.SaveFrame(tick, subtick, fd);
        }

        public override void LoadData (long tick, long subtick, float ratio) {
            // The ratio is ignored and 0 is passed, so the target is never blended between frames.
            data.LoadFrame(tick, subtick, 0);
        }

        public override IReplayData replayData {
            get { return data; }
            set {
                data = value as ReplayData<FrameData>;
            }
        }

        #endregion
        class FrameData {

            public string target;

            public override bool Equals (object obj) {
                bool rtn = obj is FrameData;
                if (rtn && target != (obj as FrameData).target) {
                    rtn = false;
                }
                return rtn;
            }

            public override int GetHashCode () {
                return 13 * 7 + target.GetHashCode();
            }

            public override string ToString () {
                return String.Format("{0} modular: {1}", ReplayManager.prefix, target);
            }
        }
    }
}
