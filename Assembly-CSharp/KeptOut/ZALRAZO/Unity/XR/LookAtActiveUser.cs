/*
 * Turns this object toward the active user's head in the update callback the update field selects.
 * It then keeps only the resulting yaw, plus an offset, and replaces pitch and roll with fixed
 * angles.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class LookAtActiveUser : MonoBehaviour
    {
        public enum UpdateMode
        {
            Update,
            LateUpdate,
            FixedUpdate
        }
        public UpdateMode update;
        public float angleOffsetX = 0f;
        public float angleOffsetY = 0f;
        public float angleOffsetZ = 0f;

        void Update()
        {
            if (update == UpdateMode.Update)
            {
                LookAt();
            }
        }

        void FixedUpdate()
        {
            if (update == UpdateMode.FixedUpdate)
            {
                LookAt();
            }
        }

        void LateUpdate()
        {
            if (update == UpdateMode.LateUpdate)
            {
                LookAt();
            }
        }

        void LookAt()
        {
            // Nothing moves until an active user is assigned.
            if (NotifyManager.isActiveUserAssigned)
            {
                transform.LookAt(NotifyManager.instance.activeUser.head.transform);
                // If facing the head gives local angles (20, 90, 5) and offsets are (0, 15, 0),
                // the result is (0, 105, 0), so the object stays upright.
                transform.localEulerAngles = new Vector3(
                    angleOffsetX,
                    transform.localEulerAngles.y + angleOffsetY,
                    angleOffsetZ);
            }
            
        }
    }
}
