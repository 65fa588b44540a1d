/*
 * Lets a user pick up this object with the grab button and suspends its physics while it is held.
 * Grab asks the user to hold the object, saves the Rigidbody settings, then either removes the
 * Rigidbody and switches off the enabled child colliders or makes the body kinematic. A one-shot
 * listener on NotifyManager waits for a release message naming the same device and calls Release,
 * which adds or reuses a Rigidbody and applies the saved settings. Update separately tracks a
 * per-frame velocity from position changes.
 */
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A grabbable target whose rigidbody is suspended while it is held.
    /// </summary>
    [AddComponentMenu("ZALRAZO/Target/Physic Body [ITargetDefault]")]
    public class PhysicBody : TargetBase, ITargetDefault
    {
        public bool disablePhysics = true;

        private Vector3 lastPosition;
        private Vector3 currentVelocity;
        private RigidbodyAttributes rigidbodyAttributes;
        private List<Collider> enabledColliders;

        public Vector3 velocity
        {
            get
            {
                return currentVelocity;
            }
        }


        private void Reset()
        {
            gameObject.GetComponentOrAdd<Rigidbody>();
        }
        private void Update()
        {
            // Velocity is displacement over frame time: moving 0.1 units in a 0.02 s frame gives 5
            // units/s.
            currentVelocity = (transform.position - lastPosition) / Time.deltaTime;
            lastPosition = transform.position;
        }

        private void Grab(Side side, IUser user)
        {
            IUserDevice device = user.Grab(side, gameObject, false);
            // A null device means the user did not take the object, so nothing is changed or
            // subscribed.
            if (device != null)
            {
                var rb = GetComponent<Rigidbody>();
                if (rb)
                {
                    // Saved before the body is destroyed or made kinematic; Release uses its
                    // non-null value as the sign that there is something to restore.
                    rigidbodyAttributes = new RigidbodyAttributes(rb);
                    if (disablePhysics)
                    {
                        // Collects only child colliders that are currently enabled. Release
                        // re-enables all of them.
                        enabledColliders = GetComponentsInChildren<Collider>().Where(c => c.enabled).ToList();
                        foreach (var collider in enabledColliders)
                        {
                            collider.enabled = false;
                        }
                        // Release adds a fresh Rigidbody and copies the saved settings onto it.
                        Destroy(rb);
                    }
                    else
                    {
                        rb.isKinematic = true;
                    }
                }

                // Declared null first so the lambda can refer to itself and unsubscribe after the
                // first matching release.
                Message.OnMessageDelegate messageDelegate = null;
                messageDelegate = (MonoBehaviour sender, string message, object[] parameters) =>
                {
                    // Compares by reference with the device returned from Grab, so releases from
                    // other hands are ignored.
                    if (message == "release" && parameters.Length > 0 && parameters[0] == device)
                    {
                        NotifyManager.instance.OnMessage -= messageDelegate;
                        Release();
                    }
                };
                NotifyManager.instance.OnMessage += messageDelegate;
            }
        }
        private void Release()
        {
            if (rigidbodyAttributes != null)
            {
                Rigidbody rb = null;
                if (disablePhysics)
                {
                    rb = gameObject.AddComponent<Rigidbody>();
                    foreach (var collider in enabledColliders)
                    {
                        collider.enabled = true;
                    }
                }
                else
                {
                    rb = gameObject.GetComponent<Rigidbody>();
                }
                rigidbodyAttributes.CopyTo(rb);
                rigidbodyAttributes = null;
            }
        }

        public override bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            bool enabled = false;
            enabled |= Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);
            return enabled;
        }
        public override void OnInteract(IUserDevice userDevice)
        {
            if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice))
            {
                if (userDevice.input.buttonDown.Contains(ButtonID.grab))
                {
                    // Kills tweens on the transform before grabbing, so a running tween no longer
                    // moves it.
                    gameObject.transform.DOKill();
                    Grab(userDevice.side, userDevice.activeUser);
                }
            }
        }
    }
}
