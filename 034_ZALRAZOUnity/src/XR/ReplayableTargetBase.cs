using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Base for targets that are also recorded for replay; subclasses decide how pointer and
    /// interaction events are handled.
    /// </summary>
    public abstract class ReplayableTargetBase : ReplayableBase, ITargetInteractive
    {
        [SerializeField]
        private bool _active = true;

        public abstract bool OnPointer(PointerEvent pointer, IUserDevice userDevice);
        public abstract void OnInteract(IUserDevice userDevice);

        public virtual bool active
        {
            get { return _active; }
            set { _active = value; }
        }

        /// <summary>
        /// The replay base teardown runs first, then the shared target cleanup used by TargetBase.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            TargetBase.GenericDestroyTarget(this);
        }
    }
}
