/*
 * Tracks which interactive target a user device is pointing at, fed by raycast hits. Each hit's
 * collider is checked for an active ITargetInteractive whose exact type is in the allowed list. A
 * match becomes the current target and receives OnInteract, and the hit is stored on the device.
 * Assigning target sends Exit to the old one and Enter to the new, keeping the device's
 * activeTargets list and highlights in step, or sends Stay when the same target is set again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Core.Unity;

namespace ZALRAZO.Unity.XR
{
    public class GenericInteractionChecker
    {
        #region Fields
        private List<Type> _typesToCheck;
        private IUserDevice _linkedDevice;
        private ITargetInteractive _target;
        #endregion

        #region Properties
        public ITargetInteractive target
        {
            get { return _target; }

            set
            {
                // The old target is removed and unhighlighted only when it accepts Exit; the new
                // one is added with a white highlight only when it accepts Enter.
                if (_target != value)
                {
                    if (!_target.IsDestroyed() && _target.OnPointer(PointerEvent.Exit, _linkedDevice))
                    {
                        _linkedDevice.activeTargets.Remove(_target);
                        NotifyManager.highlight.Off(_target.gameObject);
                    }

                    _target = value;
                    if (!_target.IsDestroyed() && _target.OnPointer(PointerEvent.Enter, _linkedDevice))
                    {
                        _linkedDevice.activeTargets.Add(_target);
                        NotifyManager.highlight.On(_target.gameObject, Highlight.Color.White);
                    }
                }
                else if (!_target.IsDestroyed())
                    _target.OnPointer(PointerEvent.Stay, _linkedDevice);
            }
        }
        #endregion

        #region Methods
        public virtual void ClearTargets()
        {
            // Goes through the setter, so the current target still receives Exit.
            target = null;
        }

        public GenericInteractionChecker(IUserDevice linkedDevice, Type[] types)
        {
            _linkedDevice = linkedDevice;
            _typesToCheck = new List<Type>(types);
        }

        /* Used to check with a SINGLE Raycast. */
        public virtual bool SingleRaycastUpdate(RaycastHit hit)
        {
            ITargetInteractive tempTarget;
            bool interacted = InternalRaycast(hit, out tempTarget);

            if (!interacted)
            {
                // Single mode clears the target on a miss; the out value is discarded.
                target = null;
            }

            return interacted;
        }

        /* Used to check with a MULTIPLE Raycast. */
        public virtual bool MultipleRaycastUpdate(RaycastHit hit, out ITargetInteractive tempTarget)
        {
            bool interacted = InternalRaycast(hit, out tempTarget);
            if (!interacted)
            {
                // A miss leaves target unchanged and only nulls the out value. A hit has already
                // moved target, so each successful call changes the current target.
                tempTarget = null;
            }
            return interacted;
        }

        /* Used to check with a Raycast. */
        private bool InternalRaycast(RaycastHit hit, out ITargetInteractive tempTarget)
        {
            bool interacted = false;
            tempTarget = hit.collider.GetComponent<ITargetInteractive>();
            if (tempTarget != null && tempTarget.active && isAllowedType(tempTarget.GetType()))
            {
                target = tempTarget;
                target.OnInteract(_linkedDevice);
                _linkedDevice.activeHit = hit;
                interacted = true;
            }
            return interacted;
        }

        bool isAllowedType(Type typeToCheck)
        {
            bool valid = false;

            for (int i = 0; i < _typesToCheck.Count; i++)
            {
                // Types are compared for exact equality, so a subclass of a listed type is
                // rejected unless it is listed itself.
                if (_typesToCheck[i] == typeToCheck)
                {
                    valid = true;
                    break;
                }
            }
            return valid;
        }
        #endregion
    }
}
