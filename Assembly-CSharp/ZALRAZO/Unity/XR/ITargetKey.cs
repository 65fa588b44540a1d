using ZALRAZO.Unity.XR.Mountpoint;
using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Project object that har:
    /// - a key mountpoint
    /// - a lock mountpoint
    /// </summary>
    public interface ITargetKey : ITargetInteractive
    {
        /// <summary>
        /// Mountpoint where the key sits, separate from the lock the key acts on.
        /// </summary>
        IMountpoint keyMountpoint { get; }

        /// <summary>
        /// Lock driven by this key target; may be a different object from the key mountpoint.
        /// </summary>
        ILockable lockable { get; }
    }
}
