/*
 * Editor helper component that draws a small black marker shape of two spheres and three bars near
 * its position while the object is selected.
 */
using UnityEngine;

namespace ZALRAZO.Core.Unity.Audio
{
    public class SoundSpawn : MonoBehaviour
    {
        public void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.black;
            // Offsets are added to the world position on fixed axes, so the marker ignores the
            // object's rotation and scale.
            Gizmos.DrawSphere(new Vector3(this.transform.position.x + 0.07f, this.transform.position.y, this.transform.position.z), 0.05f);
            Gizmos.DrawSphere(new Vector3(this.transform.position.x - 0.07f, this.transform.position.y, this.transform.position.z), 0.05f);
            // The three cubes form two upright bars joined by a crossbar above the spheres.
            Gizmos.DrawCube(new Vector3(this.transform.position.x + 0.0307f, this.transform.position.y + 0.07f, this.transform.position.z), new Vector3(0.02f, 0.15f, 0.03f));
            Gizmos.DrawCube(new Vector3(this.transform.position.x - 0.039f, this.transform.position.y + 0.15f, this.transform.position.z), new Vector3(0.16f, 0.035f, 0.03f));
            Gizmos.DrawCube(new Vector3(this.transform.position.x - 0.109f, this.transform.position.y + 0.07f, this.transform.position.z), new Vector3(0.02f, 0.15f, 0.03f));
        }
    }
}
