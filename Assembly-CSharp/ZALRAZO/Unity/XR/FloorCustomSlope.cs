/*
 * Marks a surface as walkable floor of a chosen type and decides teleport permission from the
 * slope of the hit surface.
 */
using System;
using ZALRAZO.Unity;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Environment/Floor (custom slope) [IUserFloor]")]
    public class FloorCustomSlope : MonoBehaviour, IUserFloor
    {
        #region Fields
        [SerializeField]
        private FloorTypes _floorType;

        [Range(0, 90)]
        public float maximumSlopeAngle = 45;

        [Tooltip("If enable, allow the teleportation on this surface.")]
        public bool teleportationTarget = true;
        #endregion

        #region Properties
        public bool isWalkable
        {
            get { return true; }
        }

        public FloorTypes floorType
        {
            get { return _floorType; }
        }

        /// <summary>
        /// Mirrors the component's enabled flag, so disabling the component deactivates the floor.
        /// </summary>
        public bool active { get { return enabled; } set { enabled = value; } }
        #endregion

        #region Methods
        /* Used to manage the user's allowance on teleportation. */
        public bool AllowTeleportation(IUser user, ref RaycastHit hit, float maximumSlopeAngle)
        {
            bool allowTeleport = false;
            if (teleportationTarget)
            {
                // The limit comes from this component's maximumSlopeAngle field. With 45, a hit
                // normal tilted 30 degrees from up passes, one tilted 50 fails, and a flat floor
                // gives 0.
                allowTeleport = Vector3.Angle(hit.normal, Vector3.up) < this.maximumSlopeAngle;
            }

            return allowTeleport;
        }

        /* Used to manage the targeting visibility. */
        public void ManageTeleportation(Teleport.State state, IUser user, Vector3 position)
        {
            
        }
        #endregion
    }
}
