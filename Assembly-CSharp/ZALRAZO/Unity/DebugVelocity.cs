/*
 * While selected in the editor, labels the object with its Rigidbody's speed to two decimals,
 * using the font size, offset and color set here.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class DebugVelocity : MonoBehaviour
    {
        public int  fontSize = 8;
        public float verticalOffset = 1.0f;
        public Color color = Color.white;

		private Rigidbody rigidbody;

		void OnEnable()
		{
			// Cached on enable; with no Rigidbody nothing is drawn.
			rigidbody = GetComponent<Rigidbody>();
		}

		void OnDrawGizmosSelected()
		{
			if(rigidbody)
			{
				GizmosUtils.DrawText(string.Format("{0:0.00}", rigidbody.velocity.magnitude), transform.position, fontSize, verticalOffset, color);
			}
		}
    }
}
