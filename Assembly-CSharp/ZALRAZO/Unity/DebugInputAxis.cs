/*
 * Each frame, stores the current value of the named input axis in a public field for inspection,
 * skipping the read while the name is empty.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    [AddComponentMenu("ZALRAZO/Debug/Debug Input Axis")]
    public class DebugInputAxis : MonoBehaviour
    {
        public string name;
        public float valueRead;

        void Update()
        {
            if (name != string.Empty)
            {
                valueRead = Input.GetAxis(name);
            }
        }
    }
}
