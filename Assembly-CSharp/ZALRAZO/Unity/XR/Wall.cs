/*
 * A user wall with an inspector active flag and a friction value that the inspector limits to 0 to
 * 10, with a default of 1; the setter does not clamp. Every collision report returns true, and
 * visibility is a plain settable flag.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Environment/Wall [IUserWall]")]
    public class Wall : MonoBehaviour, IUserWall
    {
        public bool visible { get; set; }
        [SerializeField]
        private bool _active = true;

        [SerializeField]
        [Range(0, 10)]
        private float _friction = 1.0f;

        public bool active
        {
            get { return _active; }

            set { _active = value; }
        }

        public float friction
        {
            get { return _friction; }

            set { _friction = value; }
        }

        public bool OnCollision(IUser user, RaycastHit hit)
        {
            return true;
        }
    }
}
