/*
 * Declares a teleportation target with an allow check and state handling. AllowTeleportation takes
 * the hit by ref, so an implementation can change the caller's hit.
 */
using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    public interface IUserTeleportation : IGameObject, IActivable
    {
        bool AllowTeleportation(IUser user, ref RaycastHit hit, float maximumSlopeAngle);

        void ManageTeleportation(Teleport.State state, IUser user, Vector3 position);
    }
}
