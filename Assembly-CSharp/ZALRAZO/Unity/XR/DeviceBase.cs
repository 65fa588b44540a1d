/*
 * Finds what an XR device points at and keeps the device's current interactive target in step with
 * it. Each replay update sphere-casts along the device's grab ray and, when nothing is grabbed
 * there, along its click ray. It takes the nearest accepted hit and that hit's target component,
 * and assigns the result through the target property unless the target is locked. That assignment
 * sends pointer Exit, Enter or Stay events, updates the device's activeTargets list and the user's
 * interaction color, and switches object highlights. A highlight is turned off only once no device
 * of the local or collaborative user still lists the target.
 */
namespace ZALRAZO.Unity.XR
{
    using System;
    using System.Collections.Generic;
    using ZALRAZO.Core.Unity;
    using ZALRAZO.Core.Unity.Interfaces;
    using ZALRAZO.Core.Unity.Utils;
    using ZALRAZO.Core.Utils;
    using ZALRAZO.Unity.XR.Highlight;
    using UnityEngine;

    public abstract class DeviceBase<T> : DeviceBaseLowLevel
        where T : ITargetInteractive
    {
        /// <summary>
        /// Backing field of target; writing it directly skips the pointer events and highlight
        /// bookkeeping that the setter performs.
        /// </summary>
        protected T _target;

        /// <summary>
        /// Reflection cache for a proxy's public target property and its getter, filled on first
        /// use in CheckTargetParentingForHighlightOn; as statics of a generic class there is one
        /// pair per closed DeviceBase&lt;T&gt;.
        /// </summary>
        private static System.Reflection.PropertyInfo _proxyTargetPropertyInfo;

        private static System.Reflection.MethodInfo _proxyTargetMethodInfo;

        public override void ClearTargets()
        {
            // Going through the setter sends pointer Exit to the old target and turns its
            // highlight off if no device still lists it; the list is then emptied of anything the
            // setter left, such as a target whose Exit was refused.
            target = default(T);
            this.activeTargets.Clear();
        }

        /// <summary>
        /// Built lazily and cached; by default only T is accepted, and RaycastMultiple tries the
        /// entries in list order.
        /// </summary>
        public override List<Type> targetTypes => _targetTypes ??= new List<Type>() { typeof(T) };

        public virtual T target
        {
            get => _target;
            // Every write runs GenericAssignTarget, even when the value is the same, so assigning
            // the same target each update sends Stay events.
            set => DeviceBase<T>.GenericAssignTarget(ref _target, value, this);
        }

        /// <summary>
        /// When the targeter is not ready the targets are cleared; otherwise a locked target is
        /// kept, an unlocked one is replaced by the raycast result, and whichever target remains
        /// gets OnInteract.
        /// </summary>
        public override void ReplayUpdate()
        {
            if (targeterReady)
            {
                if (!this.targetLocked)
                {
                    this.target = this.RaycastWith<T>(null, true, true);
                }

                // The raycast can yield default or a destroyed object, so the target is checked
                // before OnInteract.
                if (!IGameObjectHelper.IsDestroyed(this.target))
                {
                    target.OnInteract(this);
                }
            }
            else
            {
                ClearTargets();
            }
        }

        /// <summary>
        /// Sphere-casts once and stores the closest accepted hit in activeHit. The result is that
        /// hit's T1 component when it exists and is active, otherwise default. A hit is accepted
        /// when it is not on this device's own object, carries none of the passThrough component
        /// types, is not a trigger, is not the active user's own collider transform, and lies above
        /// zero distance unless insideHitAllowed. Example: hits at 0, 0.3 and 0.1 with
        /// insideHitAllowed false keep the 0.1 hit.
        /// </summary>
        private T1 RaycastSinglePass<T1>(DeviceSphereCastSettings settings, Ray ray, Type[] passThrough = null,
            bool targetSearch = true, bool targetCount = true)
            where T1 : ITargetInteractive
        {
            T1 target = default(T1);

            RaycastHit targetHit = default(RaycastHit);

            // _cachedHits is a shared buffer, so at most its length of hits is seen, and its
            // contents last only until the next cast into it.
            int nbOfHits = Physics.SphereCastNonAlloc(ray, settings.radius, _cachedHits, settings.distance);
            float smallestDistance = float.PositiveInfinity;

            for (int i = 0; i < nbOfHits; i++)
            {
                var hit = _cachedHits[i];

                bool shouldPassThrough = false;

                {
                    if (hit.collider.gameObject == gameObject)
                    {
                        shouldPassThrough = true;
                    }
                    if (!shouldPassThrough && passThrough != null)
                    {
                        for (int j = 0; j < passThrough.Length; j++)
                        {
                            if (hit.collider.TryGetComponent(passThrough[j], out var comp))
                            {
                                shouldPassThrough = true;
                                break;
                            }
                        }
                    }
                    if (!shouldPassThrough && !hit.collider.isTrigger)
                    { // always exclude trigger for now !
                        if (hit.collider.transform != this.activeUser.transform)
                        {
                            // smallestDistance updates only for a hit that is accepted, so a
                            // refused zero-distance hit does not mask any farther hit.
                            // we use normally greater than
                            // if hit.distance is 0, it means inside something, and this is not what we want (raycast to be ignored)
                            // BUT we have issue for things on top of the user that are considered at 0 distance, so we need to manage this case
                            if (hit.distance < smallestDistance && (hit.distance > 0 || settings.insideHitAllowed))
                            {
                                smallestDistance = hit.distance;
                                targetHit = hit;
                            }
                        }
                    }
                }
            }

            // activeHit is written even when no hit was accepted, which leaves a default hit with
            // a null collider.
            this.activeHit = targetHit;

            if (targetHit.collider && targetSearch)
            {
                if (targetHit.collider.gameObject.TryGetComponent<T1>(out T1 targetFound))
                {
                    // A component that is found but inactive leaves the result at default, the
                    // same as no component.
                    if (targetFound.active)
                    {
                        target = targetFound;
                    }

                }
                else
                {
                    // if target does not have the component, considered no target to avoid invalid target highlight
                    target = default(T1);
                }
            }
            else
            {
                target = default(T1);
            }
            return target;
        }

        /// <summary>
        /// Applies the same hit filtering as RaycastSinglePass, but sorts the hits by distance
        /// first, so the first accepted hit is the nearest. The target may be a component of any
        /// type in targetTypes, not only T1. Types are tried in list order, and the first component
        /// that is alive and active wins. activeHit is reset up front, so a cast with no hits
        /// leaves it default.
        /// </summary>
        private ITargetInteractive RaycastMultiple(DeviceSphereCastSettings settings, Ray ray, Type[] passThrough = null,
            bool targetSearch = true)
        {
            ITargetInteractive result = null;

            RaycastHit targetHit = default(RaycastHit);
            this.activeHit = targetHit;
            int nbOfHits = Physics.SphereCastNonAlloc(ray, settings.radius, _cachedHits, settings.distance);

            if (nbOfHits > 0)
            {
                // Sorting is what lets the break below stop at the nearest accepted hit.
                PhysicsUtils.SortRaycastHitsByDistance(ref _cachedHits, nbOfHits);

                for (int i = 0; i < nbOfHits; i++)
                {
                    var hit = _cachedHits[i];

                    bool shouldPassThrough = false;

                    if (hit.collider.gameObject == gameObject)
                    {
                        shouldPassThrough = true;
                    }
                    if (!shouldPassThrough && passThrough != null)
                    {
                        for (int j = 0; j < passThrough.Length; j++)
                        {
                            if (hit.collider.TryGetComponent(passThrough[j], out var comp))
                            {
                                shouldPassThrough = true;
                                break;
                            }
                        }
                    }
                    if (!shouldPassThrough && !hit.collider.isTrigger)
                    { // always exclude trigger for now !
                        if (hit.collider.transform != this.activeUser.transform)
                        {
                            // we use normally greater than
                            // if hit.distance is 0, it means inside something, and this is not what we want (raycast to be ignored)
                            if (hit.distance > 0)
                            {
                                targetHit = hit;
                                break;
                            }
                            // BUT we have issue for things on top of the user that are considered at 0 distance, so we need to manage this case
                            else if (hit.distance <= 0 && settings.insideHitAllowed)
                            {
                                targetHit = hit;
                                break;
                            }
                        }
                    }
                }

                this.activeHit = targetHit;

                if (targetHit.collider && targetSearch)
                {
                    for (int i = 0; i < targetTypes.Count; i++)
                    {
                        if (targetHit.collider.gameObject.TryGetComponent(targetTypes[i],
                                out Component comp))
                        {
                            //potential issue we search for any interactive from target list and not only yourself
                            //so we can have multiple things on the device which could answer
                            ITargetInteractive targetFound = comp as ITargetInteractive;

                            if (!IGameObjectHelper.IsDestroyed(targetFound)
                                && targetFound.active
                           )
                            {
                                result = targetFound;
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the grab pass first when the user has grab enabled, and its result stands when it
        /// finds a target. Otherwise the click pass runs when click is enabled, and its result
        /// replaces the grab result. With both passes off it returns default and activeHit keeps
        /// its earlier value.
        /// </summary>
        public T1 RaycastWith<T1>(Type[] passThrough = null, bool targetSearch = true, bool targetCount = true)
            where T1 : ITargetInteractive
        {
            var target = default(T1);

            if (this.activeUser.useGrab)
            {
                var worldRayGrab = GetRay(this.side, RaycastPass.Grab);
                // Saved before the grab cast overwrites activeHit, so RaycastWithProcessGrab can
                // fall back to it.
                var previousHit = this.activeHit;

                target = this.RaycastSinglePass<T1>(this.grab, worldRayGrab, passThrough, targetSearch, targetCount);

                this._targetGrabbed = target != null;

                if (this._targetGrabbed)
                {
                    RaycastWithProcessGrab(worldRayGrab, previousHit);
                }
            }
            else
            {
                _targetGrabbed = false;
            }

            if (!this.targetGrabbed && this.activeUser.useClick)
            {
                var worldRayClick = GetRay(this.side, RaycastPass.Click);

                target = this.RaycastSinglePass<T1>(this.click, worldRayClick, passThrough, targetSearch, targetCount);
            }

            return target;
        }

        /// <summary>
        /// Uses the same two-pass order as RaycastWith, but through RaycastMultiple, so any
        /// targetTypes entry can be returned; a grab counts only when the result is not destroyed.
        /// </summary>
        public ITargetInteractive MultipleRaycastWith(Type[] passThrough = null, bool targetSearch = true)
        {
            ITargetInteractive result = null;

            if (this.activeUser.useGrab)
            {
                var worldRayGrab = GetRay(this.side, RaycastPass.Grab);
                var previousHit = this.activeHit;

                result = this.RaycastMultiple(this.grab, worldRayGrab, passThrough, targetSearch);

                this._targetGrabbed = !IGameObjectHelper.IsDestroyed(result);

                if (this._targetGrabbed)
                {
                    RaycastWithProcessGrab(worldRayGrab, previousHit);
                }
            }
            else
            {
                _targetGrabbed = false;
            }

            if (!this.targetGrabbed && this.activeUser.useClick)
            {
                var worldRayClick = GetRay(this.side, RaycastPass.Click);

                result = this.RaycastMultiple(this.click, worldRayClick, passThrough, targetSearch);
            }

            return result;
        }

        /// <summary>
        /// Refines a grab hit with a plain ray cast from the grab ray's origin, against the hit
        /// normal, 10% longer than the grab radius. Its hit on the same collider replaces
        /// activeHit; for example, a radius of 0.05 gives a 0.055 ray. If that ray misses the
        /// collider, the sphere-cast hit stays. If the kept hit has a distance of 0 or less, the
        /// hit from before the grab pass is restored.
        /// </summary>
        private void RaycastWithProcessGrab(Ray ray, RaycastHit previousHit)
        {
            // Reuses _cachedHits, so the grab pass's sphere-cast hits are overwritten here.
            int nbValidation = Physics.RaycastNonAlloc(ray.origin, -activeHit.normal, _cachedHits, grab.radius * 1.1f);

            for (int i = 0; i < nbValidation; i++)
            {
                if (_cachedHits[i].collider == activeHit.collider)
                {
                    activeHit = _cachedHits[i];
                    break;
                }
            }

            if (activeHit.distance <= 0)
            {
                activeHit = previousHit;
            }
        }

        /// <summary>
        /// Moves a device from one target to another. On a new reference, the old target gets Exit
        /// and the new one gets Enter; when the new target accepts Enter, it is highlighted and
        /// added to activeTargets. A refused Enter stores default instead, so the next assignment
        /// of the same object counts as a change again and retries Enter. The same reference gets
        /// Stay.
        /// </summary>
        protected static void GenericAssignTarget<T2>(ref T2 existingValue, T2 newValue, IUserDevice device)
            where T2 : ITargetInteractive
        {
            if (!ReferenceEquals(existingValue, newValue))
            {
                if (!IGameObjectHelper.IsDestroyed(existingValue))
                {
                    // When Exit returns false, the old target keeps its activeTargets entry and
                    // its highlight, though the field still moves to the new value.
                    if (existingValue.OnPointer(PointerEvent.Exit, device))
                    {
                        if (!IGameObjectHelper.IsDestroyed(device.activeUser))
                        {
                            // Removal comes before IsTargetActiveInDevice; otherwise this device's
                            // own list would still hold the target and its highlight would stay
                            // on.
                            device.activeTargets.Remove(existingValue);

                            // check if the old is still in a device active target list
                            if (!DeviceBase<T>.IsTargetActiveInDevice(existingValue))
                            {
                                NotifyManager.highlight.Off(existingValue.gameObject);
                            }
                        }
                    }
                }

                existingValue = newValue;

                if (!IGameObjectHelper.IsDestroyed(existingValue))
                {
                    if (existingValue.OnPointer(PointerEvent.Enter, device))
                    {
                        if (!IGameObjectHelper.IsDestroyed(device.activeUser))
                        {
                            HighlightOn(device, existingValue);
                            device.activeTargets.Add(existingValue);
                        }
                    }
                    else
                    {
                        // For a refused Enter, the stored target is cleared and this side's
                        // interaction color is reset; with no live device user, the color is reset
                        // on NotifyManager's active user instead.
                        existingValue = default(T2);

                        if (!IGameObjectHelper.IsDestroyed(device.activeUser))
                        {
                            device.activeUser!.SetInteractionColor(device.side, null);
                        }
                        else
                        {
                            Debug.LogErrorFormat(
                                "The active user is null for the device {0} when the pointer enter is refused !",
                                device);
                            NotifyManager.instance.activeUser.SetInteractionColor(device.side, null);
                        }
                    }
                }
                else
                {
                    // For a null or destroyed new value, only this side's interaction color is
                    // reset.
                    if (!IGameObjectHelper.IsDestroyed(device.activeUser))
                    {
                        device.activeUser!.SetInteractionColor(device.side, null);
                    }
                    else
                    {
                        NotifyManager.instance.activeUser.SetInteractionColor(device.side, null);
                    }
                }
            }
            else if (!IGameObjectHelper.IsDestroyed(existingValue))
            {
                existingValue.OnPointer(PointerEvent.Stay, device);
            }
        }

        /// <summary>
        /// Sets the user's interaction color for this side to the device's highlightColor,
        /// converted through Highlighter, and highlights the target's game object with the same
        /// color.
        /// </summary>
        protected static void HighlightOn(IUserDevice device, ITargetInteractive target)
        {
            device.activeUser.SetInteractionColor(device.side, Highlighter.HighlightColorToColor(device.highlightColor));

            NotifyManager.highlight.On(target.gameObject, device.highlightColor);
        }

        /// <summary>
        /// Reports whether any device of the local active user, or of the collaborative user when
        /// one is assigned, lists the target. Checks stop at the first match, and destroyed
        /// collaborative devices are skipped.
        /// </summary>
        public static bool IsTargetActiveInDevice(ITargetInteractive target)
        {
            bool isActive = false;

            isActive |= NotifyManager.instance.activeUser.leftDevice.activeTargets.Contains(target);
            if (!isActive)
            {
                isActive |= NotifyManager.instance.activeUser.rightDevice.activeTargets.Contains(target);
            }

            //remote case we add other active targets to revert highlight
            if (!isActive && NotifyManager.isCollaborativeUserAssigned)
            {
                if (!IGameObjectHelper.IsDestroyed(NotifyManager.instance.collaborativeUser.leftDevice))
                {
                    isActive |= NotifyManager.instance.collaborativeUser.leftDevice.activeTargets.Contains(target);
                }

                if (!isActive && !IGameObjectHelper.IsDestroyed(NotifyManager.instance.collaborativeUser.rightDevice))
                {
                    isActive |= NotifyManager.instance.collaborativeUser.rightDevice.activeTargets.Contains(target);
                }
            }

            return isActive;
        }

        /// <summary>
        /// Returns true only when the previous value is null or destroyed, the new one is alive,
        /// and the new target is among the ITargetInteractive components under some alive entry of
        /// targetsToDisable, the entry itself included. For an entry whose direct base type is a
        /// constructed TargetBaseProxy&lt;&gt;, the components under the proxy's own target are
        /// searched first. The search stops at the first match.
        /// </summary>
        public static bool CheckTargetParentingForHighlightOn(List<ITargetInteractive> targetsToDisable,
            ITargetInteractive targetToCheckPreviousValue, ITargetInteractive targetToCheckNewValue)
        {
            bool result = false;

            if (IGameObjectHelper.IsDestroyed(targetToCheckPreviousValue) && !IGameObjectHelper.IsDestroyed(targetToCheckNewValue))
            {
                for (int i = 0; i < targetsToDisable.Count; i++)
                {
                    if (!IGameObjectHelper.IsDestroyed(targetsToDisable[i]))
                    {
                        Type type = targetsToDisable[i].GetType();

                        //quick way to avoid refactor of a lot of classes that need acess to the target property (even if not very elegant)
                        if (type.BaseType.IsGenericType &&
                            type.BaseType.GetGenericTypeDefinition() == typeof(TargetBaseProxy<>))
                        {
                            // The property and getter are looked up once, from the first proxy
                            // type met, and reused for later entries of any proxy type.
                            if (_proxyTargetPropertyInfo == null)
                            {
                                _proxyTargetPropertyInfo = type.GetProperty("target",
                                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                            }

                            if (_proxyTargetPropertyInfo != null)
                            {
                                if (_proxyTargetMethodInfo == null)
                                {
                                    _proxyTargetMethodInfo = _proxyTargetPropertyInfo.GetGetMethod();
                                }

                                if (_proxyTargetMethodInfo != null)
                                {
                                    var proxyTargetInteractive =
                                        _proxyTargetMethodInfo.Invoke(targetsToDisable[i], null) as ITargetInteractive;

                                    if (!IGameObjectHelper.IsDestroyed(proxyTargetInteractive))
                                    {
                                        // GetComponentsInChildren includes the object itself and,
                                        // by default, skips inactive children.
                                        ITargetInteractive[] targetInteractive = proxyTargetInteractive.transform
                                            .GetComponentsInChildren<ITargetInteractive>();

                                        foreach (var comp in targetInteractive)
                                        {
                                            if (comp.Equals(targetToCheckNewValue))
                                            {
                                                result = true;
                                                break;
                                            }
                                        }

                                        if (result)
                                        {
                                            // This break leaves the loop over targetsToDisable, so
                                            // the standard check below is skipped for this entry.
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        //standard  case : get only child components of the disable components
                        {
                            // Runs for proxy entries too, whenever the search under the proxy's
                            // target found nothing.
                            ITargetInteractive[] targetInteractive =
                                targetsToDisable[i].transform.GetComponentsInChildren<ITargetInteractive>();

                            foreach (var comp in targetInteractive)
                            {
                                if (comp.Equals(targetToCheckNewValue))
                                {
                                    result = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (result)
                    {
                        break;
                    }
                }
            }

            return result;
        }
    }
}
