/*
 * Lowers this object each frame so it sits the referenced user's real height below its parent's
 * origin, looking the IUser up once at Start.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class Ground : MonoBehaviour
    {
        public GameObject userReference;
        IUser user;

        void Start()
        {
            if(userReference != null)
            {
                user = userReference.GetComponent<IUser>();
                if(user == null)
                {
                    Debug.LogWarning("No IUser found in reference {0}", userReference);
                }
            }
        }

        void Update()
        {
            if(user != null)
            {
                Vector3 localPos = transform.localPosition;
                // Example: a realHeight of 1.7 puts the ground at local y -1.7, while x and z are
                // kept.
                localPos.y = -user.realHeight;
                transform.localPosition = localPos;
            }
        }
    }
}
