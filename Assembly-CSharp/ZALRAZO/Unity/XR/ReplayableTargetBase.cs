/*
 * An abstract base for replayable objects the user can point at and interact with. Subclasses
 * supply pointer and interaction handling, while this class holds an inspector active flag and can
 * switch colliders. On destroy it runs the base cleanup before Target.GenericDestroyTarget.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public abstract class ReplayableTargetBase : ReplayableBase, ITargetInteractive
    {
        [SerializeField]
        private bool _active = true;

        public abstract bool OnPointer(PointerEvent pointer, IUserDevice userDevice);
        public abstract bool OnInteract(IUserDevice userDevice);
        /// <summary>
        /// With includeChildren, colliders on this object and its active children are switched;
        /// otherwise only colliders on this object are switched.
        /// </summary>
        public void SetColliderActive(bool active, bool includeChildren = false) { foreach (var c in includeChildren ? GetComponentsInChildren<Collider>() : GetComponents<Collider>()) c.enabled = active; }

        public virtual bool active
        {
            get { return _active; }
            set { _active = value; }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Target.GenericDestroyTarget(this);
        }
    }
}
