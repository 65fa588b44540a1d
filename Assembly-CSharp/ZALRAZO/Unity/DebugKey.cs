/*
 * Each frame, reads whether the named key is held, was released, or was pressed into public fields
 * for inspection. Nothing is read while the name is empty.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class DebugKey : MonoBehaviour
    {
        public string name;
        public bool valueRead;
        public bool valueUpRead;
        public bool valueDownRead;

        void Update()
        {
            if (name != string.Empty)
            {
                valueRead = Input.GetKey(name);
                valueUpRead = Input.GetKeyUp(name);
                valueDownRead = Input.GetKeyDown(name);
            }
        }
    }
}
