/*
 * Makes an object grabbable and remembers its physics settings while it is held. A TriggerTips
 * press stops its DOTween tweens and asks the user to grab it. On success, the Rigidbody settings
 * are snapshotted, then either the enabled colliders are disabled and the Rigidbody destroyed, or
 * the body is made kinematic, depending on disablePhysics. Release runs when the active user
 * switches to a DeviceDefault device; it re-enables the colliders, re-adds the Rigidbody if needed
 * and restores the snapshot. velocity is computed on each replay update from the change in
 * position.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using ZALRAZO.Unity;
using ZALRAZO.Core.Unity.Extensions;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Target/Physic Body [ITargetDefault]")]
    public class PhysicBody : TargetDefault
    {
        Vector3 _lastPosition;
        /// <summary>
        /// Current velocity of this object
        /// </summary>
        Vector3 _currentVelocity;
        public Vector3 velocity => _currentVelocity;


        RigidbodyAttributes _rigidbodyAttributes;

        List<Collider> _enabledColliders;

        public bool disablePhysics = true;

        protected override void Reset()
        {
            base.Reset();
            gameObject.GetComponentOrAdd<Rigidbody>();
        }


        public override void ReplayUpdate()
        {
            // Example: moving 0.1 units over a 0.02 s frame gives a speed of 5 units per second
            // along the direction of motion.
            _currentVelocity = (transform.position - _lastPosition) / Time.deltaTime;
            _lastPosition = transform.position;

        }

        /// <summary>
        /// Grab object 
        /// </summary>
        /// <param name="side"></param>
        void Grab(Side side, IUser user)
        {

            var _grab = user.Grab(side, gameObject, false);
            if (_grab != null)
            {
                Rigidbody _rigidbody = GetComponent<Rigidbody>();
                if (_rigidbody)
                {
                    // The snapshot is taken before the Rigidbody is destroyed so Release can
                    // rebuild it with the same settings.
                    _rigidbodyAttributes = new RigidbodyAttributes(_rigidbody);

                    if (disablePhysics)
                    {
                        // With physics disabled, the enabled child colliders are turned off and
                        // the Rigidbody is removed while held.
                        _enabledColliders = GetComponentsInChildren<Collider>().Where(c => c.enabled).ToList();
                        foreach (var enabledCollider in _enabledColliders)
                        {
                            enabledCollider.enabled = false;
                        }
                        // Unity destroys the component at the end of the frame, not immediately.
                        Destroy(_rigidbody);
                    }
                    else
                    {
                        _rigidbody.isKinematic = true;

                    }

                }

                // Removing before adding keeps a single subscription after repeated grabs. It
                // subscribes on NotifyManager's active user rather than the user passed in.
                NotifyManager.instance.activeUser.OnDeviceChanged -= OnUserDeviceChanged;
                NotifyManager.instance.activeUser.OnDeviceChanged += OnUserDeviceChanged;
            }
        }

        /// <summary>
        /// Release the object if active user changes device for the default device
        /// </summary>
        /// <param name="newDevice"></param>
        private void OnUserDeviceChanged(IUserDevice oldDevice, IUserDevice newDevice)
        {
            if(newDevice is DeviceDefault)
            {
                Release();
            }
        }

        /// <summary>
        /// Release current object
        /// </summary>
        private void Release()
        {
            NotifyManager.instance.activeUser.OnDeviceChanged -= OnUserDeviceChanged;
            // There is nothing to restore if the grabbed object had no Rigidbody or was already
            // released.
            if (_rigidbodyAttributes != null)
            {
                Rigidbody _rigidbody;
                if (disablePhysics)
                {
                    _rigidbody = gameObject.AddComponent<Rigidbody>();

                    foreach (var enabledCollider in _enabledColliders)
                    {
                        enabledCollider.enabled = true;
                    }

                }
                else
                {
                    _rigidbody = gameObject.GetComponent<Rigidbody>();
                }

                _rigidbodyAttributes.CopyTo(_rigidbody);

                // Clearing the snapshot makes a second Release a no-op.
                _rigidbodyAttributes = null;
            }
        }


        protected override bool DoInteract(IUserDevice userDevice)
        {
            bool _result = false;

            if (userDevice.input.IsButtonDown(ButtonID.TriggerTips))
            {
                var _transform = gameObject.transform;
                // Stops any DOTween tweens on the transform so they do not fight the grab.
                _transform.DOKill();
                Grab(userDevice.side, userDevice.activeUser);
                // True is returned whenever the button was pressed, even if user.Grab returned
                // null.
                _result = true;
            }

            return _result;
        }
    }
}
