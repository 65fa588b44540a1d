/*
 * Teleports the active user on a primary press when their navigation is not locked. It sphere
 * casts along the UI ray with the user's radius up to click distance and walks the hits nearest
 * first. An active IUserWall stops the search without moving the user. The first collider whose
 * IUserTeleportation allows it sends the user to the hit point over teleportDuration seconds.
 */
using System.Linq;
using UnityEngine;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Unity.XR.Highlight;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Unity.Utils;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Teleporter device which is able to teleport main-user to any point of raytracing that meet the requirements
    /// </summary>
    [AddComponentMenu("ZALRAZO/Devices/Teleporter (DeviceTeleporter)")]
    public class DeviceTeleporter : DeviceBase<ITargetInteractive>
    {
        /// <summary>
        /// The duration of teleported from origin to destination
        /// </summary>
        public float teleportDuration = 0.2f;

        public override void ReplayUpdate()
        {
            if (targeterReady)
            {
                activeTick = -1;

                if (!activeUser.IsDestroyed() && !activeUser.locked && input.IsButtonDown(ButtonID.Primary) &&
                    NotifyManager.isActiveUserAssigned && !NotifyManager.instance.activeUser.activeNavigation.locked)
                {
                    var hits = Physics.SphereCastNonAlloc(GetRay(side, RaycastPass.UserInterface), NotifyManager.instance.activeUser.radius,
                                                  _cachedHits, click.distance);

                    if (hits > 0)
                    {
                        // Only the first hits entries of the 20-slot buffer are valid, and they
                        // are sorted because the cast does not return them by distance.
                        PhysicsUtils.SortRaycastHitsByDistance(ref _cachedHits, hits);
                        for (int i = 0; i < hits; i++)
                        {
                            // Unity reports distance 0 for colliders already overlapping the
                            // sphere at the ray origin, so those hits are skipped.
                            if (_cachedHits[i].distance > 0)
                            {
                                if (_cachedHits[i].collider.TryGetComponent<IUserWall>(out var _wall) && _wall.active)
                                {
                                    activeHit = _cachedHits[i];
                                    break;
                                }
                                if (_cachedHits[i].collider.TryGetComponent<IUserTeleportation>(out var _teleporter) &&
                                    _teleporter.AllowTeleportation(NotifyManager.instance.activeUser, ref _cachedHits[i], 90))
                                {
                                    activeHit = _cachedHits[i];
                                    NotifyManager.instance.activeUser.TeleportTo(activeHit.point, teleportDuration);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
