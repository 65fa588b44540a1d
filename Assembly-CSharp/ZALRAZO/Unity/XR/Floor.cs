using ZALRAZO.Core.Unity.Validator;
using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// <para>Component of a GameObject that allow the interaction with the player with a floor.</para>
    /// <para>The GameObject need to have a <see cref="Collider"/>.</para>
    /// </summary>
    [AddComponentMenu("ZALRAZO/Environment/Floor [IUserFloor]")]
    public class Floor : MonoBehaviour, IUserFloor, IUserTeleportation, IGameObject
    {
        public bool active { get { return enabled; } set { enabled = value; } }
        [SerializeField]
        private FloorTypes _floorType;
        /// <summary>
        /// Property to control if the user is walkable in this floor GameObject surface.
        /// Always return true.
        /// </summary>
        public bool isWalkable
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// The floor type, set in the inspector.
        /// </summary>
        public FloorTypes floorType
        {
            get
            {
                return _floorType;
            }
        }

        [Tooltip("If enable, allow the teleportation on this surface.")]
        public bool teleportationTarget = true;

        /// <summary>
        /// The hit normal must be strictly less steep than maximumSlopeAngle: with a limit of 30, a
        /// 30-degree surface is refused and 29.9 is accepted. When teleportationTarget is off, the
        /// result is always false.
        /// </summary>
        public virtual bool AllowTeleportation(IUser user, ref RaycastHit hit, float maximumSlopeAngle)
        {
            bool finalResult = false;

            if (teleportationTarget)
            {
                finalResult = Vector3.Angle(hit.normal, Vector3.up) < maximumSlopeAngle;
            }

            return finalResult;
        }

        /// <summary>
        /// Deliberately empty; subclasses override it to react to teleport states.
        /// </summary>
        public virtual void ManageTeleportation(Teleport.State state, IUser user, Vector3 position)
        {
        }

        #region IGameObject implements

        Transform IGameObject.transform
        {
            get
            {
                return transform;
            }
        }

        GameObject IGameObject.gameObject
        {
            get
            {
                return gameObject;
            }
        }

        bool IGameObject.enabled
        {
            get
            {
                return enabled;
            }

            set
            {
                enabled = value;
            }
        }

        #endregion
    }
}
