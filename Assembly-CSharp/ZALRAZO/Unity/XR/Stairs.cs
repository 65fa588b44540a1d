/*
 * A stair surface the user can walk on and teleport to. It is always walkable and exposes a floor
 * type, a depth with a default of 0.05, and a direction. Its active flag maps straight to the
 * component's enabled state.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Environment/Stairs [IUserStairs]")]
    public class Stairs : MonoBehaviour, IUserStairs
    {
        public bool active { get { return enabled; } set { enabled = value; } }
        [SerializeField]
        private FloorTypes _floorType;
        [SerializeField]
        private Vector3 _direction;

        public bool isWalkable
        {
            get { return true; }
        }

        public FloorTypes floorType
        {
            get { return _floorType; }
        }

        [SerializeField]
        private float _depth = 0.05f;

        public float depth
        {
            get { return _depth; }

            set { _depth = value; }
        }

        public Vector3 direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        public virtual bool AllowTeleportation(IUser user, ref RaycastHit hit, float maximumSlopeAngle)
        {
            // Teleporting onto stairs is always allowed, and the hit normal is forced to straight
            // up; this method does not use maximumSlopeAngle.
            hit.normal = Vector3.up;
            return true;
        }

        public virtual void ManageTeleportation(Teleport.State state, IUser user, Vector3 position)
        {
        }
    }
}
