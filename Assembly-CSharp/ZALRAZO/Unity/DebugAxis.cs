/*
 * Each frame, in edit mode as well, draws debug rays from the object's position along each enabled
 * local axis, scaled by length and by the matching localScale component. Positive axes are drawn
 * in red, green and blue, and negative axes in black, magenta and cyan.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    [ExecuteInEditMode]
    [AddComponentMenu("ZALRAZO/Debug/Debug Axis (Ray)")]
    public class DebugAxis : MonoBehaviour
    {
        public bool x = true;
        public bool y = true;
        public bool z = true;

        public bool negativeX = true;
        public bool negativeY = true;
        public bool negativeZ = true;


        /// <summary>
        /// With length 1 and a localScale.x of 2, for example, the X rays are two units long,
        /// because transform.right has unit length.
        /// </summary>
        public float length = 1;
        
        void Update()
        {
            if(x)
                Debug.DrawRay(transform.position, length * transform.localScale.x * transform.right, Color.red);

            if (y)
                Debug.DrawRay(transform.position, length * transform.localScale.y * transform.up, Color.green);

            if (z)
                Debug.DrawRay(transform.position, length * transform.localScale.z * transform.forward, Color.blue);
            
            
            if(negativeX)
                Debug.DrawRay(transform.position, length * transform.localScale.x * -transform.right, Color.black);

            if (negativeY)
                Debug.DrawRay(transform.position, length * transform.localScale.y * -transform.up, Color.magenta);

            if (negativeZ)
                Debug.DrawRay(transform.position, length * transform.localScale.z * -transform.forward, Color.cyan);
        }
    }
}
