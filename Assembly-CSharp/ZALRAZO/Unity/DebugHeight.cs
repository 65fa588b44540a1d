/*
 * Logs this object's height whenever it changes by more than a small threshold since the last
 * logged value. The height is world Y, or Y relative to relativeTo when that object is assigned.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class DebugHeight : MonoBehaviour
    {
        public GameObject	relativeTo;

        private float		 previousValue;
        private const float  EPSILON = 0.01f;

        /// <summary>
        /// Both branches share previousValue, so assigning or clearing relativeTo compares the new
        /// kind of height against the old one.
        /// </summary>
        private void Update()
        {
            if (relativeTo)
            {
                float currentValue = transform.position.y - relativeTo.transform.position.y;

                // Only changes above EPSILON are logged. For example, 1.000 to 1.005 is skipped.
                // previousValue starts at 0, so the first frame logs unless the height is within
                // 0.01 of zero.
                if (Mathf.Abs(currentValue - previousValue) > EPSILON)
                {
                    UnityEngine.Debug.LogFormat("{0} relative height to {1} is {2}", gameObject.name, relativeTo.name, transform.position.y - relativeTo.transform.position.y);

                    previousValue = currentValue;
                }
            }
            else
            {
                float currentValue = transform.position.y;

                if (Mathf.Abs(currentValue - previousValue) > EPSILON)
                {
                    UnityEngine.Debug.LogFormat("{0} height is {1}", gameObject.name, transform.position.y);

                    previousValue = currentValue;
                }
            }
        }
    }
}
