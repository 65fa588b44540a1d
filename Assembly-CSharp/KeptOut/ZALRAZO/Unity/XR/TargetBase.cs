using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    ///  Base classe for all targets
    /// </summary>
    public abstract class TargetBase : MonoBehaviour, ITargetInteractive
    {
        //Methods to implement
        /// <summary>
        /// Called when target is canddidate
        /// </summary>
        /// <param name="pointer"></param>
        /// <param name="userDevice"></param>
        /// <returns></returns>
        public abstract bool OnPointer(PointerEvent pointer, IUserDevice userDevice);

        /// <summary>
        /// Called when target is selected
        /// </summary>
        /// <param name="userDevice"></param>
        public abstract void OnInteract(IUserDevice userDevice);

        /// <summary>
        /// if false not interactible
        /// </summary>
        [SerializeField]
        private bool _active = true;
        public virtual bool active { get => _active; set => _active = value; }

        #region Destroy

        /// <summary>
        /// Overrides that skip the base call leave the target uncleared from the hand devices.
        /// </summary>
        public virtual void OnDestroy() => GenericDestroyTarget(this);

        /// <summary>
        /// Takes the interface, so targets that do not derive from this class can call it too.
        /// </summary>
        public static void GenericDestroyTarget(ITargetInteractive target)
        {
            // Without a NotifyManager instance, no device is cleared.
            if (NotifyManager.isInstantiated)
            {
                // The cast to object makes this a plain reference check that skips any overloaded
                // == operator. Each user is checked on its own, so a missing collaborator does not
                // stop clearing the local user.
                if ((object)NotifyManager.instance.activeUser != null)
                {
                    Target.DestroyTarget(target, NotifyManager.instance.activeUser.leftDevice);
                    Target.DestroyTarget(target, NotifyManager.instance.activeUser.rightDevice);
                }
                if ((object)NotifyManager.instance.collaborativeUser != null)
                {
                    Target.DestroyTarget(target, NotifyManager.instance.collaborativeUser.leftDevice);
                    Target.DestroyTarget(target, NotifyManager.instance.collaborativeUser.rightDevice);
                }
            }
        }
        #endregion
    }
}
