/*
 * Turns this object toward the active user's head in the update loop chosen by update, then keeps
 * only the resulting yaw plus fixed angle offsets.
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
        public float angleOffsetX = 0;
        public float angleOffsetY = 0;
        public float angleOffsetZ = 0;

        private void Update()
        {
            if (update == UpdateMode.Update)
            {
                LookAt();
            }
        }

        private void FixedUpdate()
        {
            if (update == UpdateMode.FixedUpdate)
            {
                LookAt();
            }
        }

        private void LateUpdate()
        {
            if (update == UpdateMode.LateUpdate)
            {
                LookAt();
            }
        }

        private void LookAt()
        {
            if (NotifyManager.isActiveUserAssigned)
            {
                this.transform.LookAt(NotifyManager.instance.activeUser.head.transform);
                // Pitch and roll are replaced outright and only yaw keeps the look direction. For
                // example, a yaw of 30 with offsets (10, 180, 0) gives local angles (10, 210, 0).
                this.transform.localEulerAngles = new Vector3(angleOffsetX, this.transform.localEulerAngles.y + angleOffsetY, angleOffsetZ);
            }
        }
    }
}
