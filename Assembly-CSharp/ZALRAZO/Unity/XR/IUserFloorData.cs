using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// The current or the last data about a floor navigation used by navigation and mover
    /// </summary>
    public interface IUserFloorData
    {
        IUserFloor activeFloor { get; }
        RaycastHit currentHit { get; }

        /// <summary>
        /// Stores the floor together with the hit that found it.
        /// </summary>
        void SetFloor(IUserFloor floor, RaycastHit hit);
    }
}
