using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A valid target for any user generic interaction.
    /// It can be a link, a ray blinkable part, grabable or teleportable and a sphere cast target.
    /// It must be a valid target for any ray and controller interaction.
    /// </summary>
    public interface ITargetInteractive : IUserTarget, IGameObject, IActivable
    {
        /// <summary>
        /// includeChildren defaults to false, so only this object's own collider changes unless
        /// asked.
        /// </summary>
        void SetColliderActive(bool active, bool includeChildren = false);
    }
}
