/*
 * Lets a user device fill the mountpoint: pointer enter and exit report whether the target is
 * relevant, and a trigger press places the mountable found above the user's device here if it is
 * whitelisted and the mountpoint is empty. The attachedTransform override repeats the base attach
 * and detach flow without sounds, but disables this object's collider while occupied and
 * re-enables it on removal. On destroy, DestroyTarget is called for both devices of the active and
 * collaborative users held by NotifyManager.
 */
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Mountpoint;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Core.Unity;

namespace ZALRAZO.Unity.XR.Mountpoint
{
    public class MountpointInteractive : MountpointBase, ITargetInteractive
    {
        /// <summary>
        /// Whitelist compared by reference in IsItemAllowed against each item's own transform, so
        /// listing a parent or child of the mountable's object does not match.
        /// </summary>
        [Reorderable(false, false, false, false)]
        [Tooltip("Transforms have to owned a IMountable component.")]
        public List<Transform> allowedMountables = new List<Transform>();
        public bool highlightChildren;

        public override IEnumerator AsyncInit()
        {
            foreach (var mountable in allowedMountables)
            {
                // A misconfigured entry is only logged; init continues and the entry stays in the
                // list.
                if (mountable.GetComponent<IMountable>() == null)
                {
                    Debug.LogError(mountable.name + " has to owned a IMountable component.");
                }
            }
            yield return base.AsyncInit();
        }

        public bool IsItemAllowed(IMountable item)
        {
            return allowedMountables.Contains(item.transform);
        }

        public override Transform attachedTransform
        {
            get
            {
                return this._attachedTransform;
            }
            set
            {
                if (value != _attachedTransform)
                {
                    Transform oldTransform = _attachedTransform;
                    _attachedTransform = value;
                    _active = !_attachedTransform;

                    // Unlike the base setter, no placed or removed clip is played here.
                    if (value)
                    {
                        GetComponent<Collider>().enabled = false; // disable collider to allow device to be in the mountpoint AND allow OnInteract with device
                        NotifyManager.SendMessage(this, "placed_on_mountpoint", new object[] { _attachedTransform });

                        try
                        {
                            OnPlacedOnMountpoint?.Invoke();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }

                    if (oldTransform && !value)
                    {
                        // Only the first Collider returned by GetComponent is toggled;
                        // SetColliderActive reaches the others.
                        GetComponent<Collider>().enabled = true;
                        NotifyManager.SendMessage(this, "removed_from_mountpoint", new object[] { oldTransform });
                        try
                        {
                            OnRemoveFromMountpoint?.Invoke();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
            }
        }

        public override string asyncInitFamily
        {
            get
            {
                return "111_MOUNTPOINTS";
            }
        }

        /** 
         * @brief Actions done when a device enters in or exits from the target.
         * @param[in] pointer PointerEvent that trigger
         * @param[in] userDevice The device's user (optional)
         * @return True if the action is done.
        **/
        public virtual bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            bool interacted = false;
            // Stay reports true without any validation, and any PointerEvent value other than
            // Enter, Stay or Exit returns false.
            switch (pointer)
            {
                case PointerEvent.Enter:
                    interacted = OnPointerEnter(userDevice);
                    break;
                case PointerEvent.Stay:
                    interacted = true;
                    break;
                case PointerEvent.Exit:
                    interacted = OnPointerExit(userDevice);
                    break;
            }
            return interacted;
        }

        /**
        * @brief Action when an user device enters on the target
        * @param[in] userDevice The device which interact
        * @return True if an action related to mountpoint is done
       */
        public virtual bool OnPointerEnter(IUserDevice userDevice = null)
        {
            bool interacted = false;
            if (Target.ValidateInteraction(PointerEvent.Enter, this, typeof(ITargetInteractive), userDevice))
            {
                // Fetches the device of the same side from the device's active user; a
                // DeviceDefault result is excluded below.
                var otherUserDevice = userDevice.activeUser.GetDevice(userDevice.side);
                if (!(otherUserDevice is DeviceDefault) && !_attachedTransform)
                {
                    var mountableComponent = otherUserDevice.gameObject.GetComponentInParent<IMountable>();
                    // True only when the mountpoint is empty and an IMountable in the device's
                    // parents is whitelisted, e.g. a free mountpoint whose listed mountable is
                    // above the device returns true, while an occupied one returns false.
                    interacted |= mountableComponent != null && IsItemAllowed(mountableComponent);
                }
            }
            return interacted;
        }

        /**
         * @brief Action when an user device exits from target
         * @param[in] userDevice The device which interact
         * @return True if an action related to mountpoint is done
        */
        public virtual bool OnPointerExit(IUserDevice userDevice = null)
        {
            bool interacted = false;
            if (Target.ValidateInteraction(PointerEvent.Exit, this, typeof(ITargetInteractive), userDevice))
            {
                // Exit reports true whenever validation passes, regardless of occupancy.
                interacted = true;
            }
            return interacted;
        }

        /*
         * @brief Action when an user device interacts with the target
         * @param[in] userDevice The device which interact
        **/
        public virtual bool	OnInteract(IUserDevice userDevice)
        {
            // Nothing happens unless the input reports TRIGGER as down.
            if (userDevice.input.IsButtonDown(ButtonID.TRIGGER))
            {
                var otherUserDevice = userDevice.activeUser.GetDevice(userDevice.side);
                if (Target.ValidateDevice(this, typeof(ITargetInteractive), userDevice))
                {
                    if (!(otherUserDevice is DeviceDefault))
                    {
                        var mountableComponent = otherUserDevice.gameObject.GetComponentInParent<IMountable>();
                        // Emptiness is checked again here because the mountpoint may have been
                        // filled since OnPointerEnter.
                        if (mountableComponent != null && !attachedTransform && IsItemAllowed(mountableComponent))
                        {
                            mountableComponent.PlaceOnMountpoint(this);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Toggles every collider on this GameObject, or also those on its children when
        /// includeChildren is true; the attachedTransform setter later changes only the first
        /// collider again.
        /// </summary>
        public void SetColliderActive(bool active, bool includeChildren = false) { foreach (var c in includeChildren ? GetComponentsInChildren<Collider>() : GetComponents<Collider>()) c.enabled = active; }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Skipped when NotifyManager has no instance, so no user or device lookup is
            // attempted.
            if (NotifyManager.isInstantiated)
            {
                if (NotifyManager.instance.activeUser != null)
                {
                    // Called for both devices of each user that is present.
                    Target.DestroyTarget(this, NotifyManager.instance.activeUser.leftDevice);
                    Target.DestroyTarget(this, NotifyManager.instance.activeUser.rightDevice);
                }

                if (NotifyManager.instance.collaborativeUser != null)
                {
                    Target.DestroyTarget(this, NotifyManager.instance.collaborativeUser.leftDevice);
                    Target.DestroyTarget(this, NotifyManager.instance.collaborativeUser.rightDevice);
                }
            }
        }
    }
}
