/*
 * Draws an editor gizmo for a standing slot: a translucent box of the set height and width resting
 * on the object's origin, plus a short blue line for its forward direction near head height.
 * alwaysDrawGizmos chooses whether it shows at all times or only while selected.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    public	class DebugPlayerSlot : MonoBehaviour
	{
		public float	height = 1.8f;
		public float	radius = 0.2f;
        public Color    color;
		public bool		alwaysDrawGizmos;

        void Reset()
        {
            color = Color.yellow;
            color.a = 0.75f;
        }

        void OnDrawGizmosSelected()
		{
			if(!alwaysDrawGizmos)
			{
				CustomDrawGizmos();
			}
		}
		
		void OnDrawGizmos()
		{
			if(alwaysDrawGizmos)
			{
				CustomDrawGizmos();
			}
		}
		
		void CustomDrawGizmos()
		{
			Gizmos.color = color;
			
			// The gizmo matrix is saved and restored so the box follows the object's rotation and
			// scale without skewing later gizmo drawing.
			Matrix4x4 preTransform = Gizmos.matrix;
			Gizmos.matrix = transform.localToWorldMatrix;

            // Centering at half height puts the box's base on the local origin; for example,
            // height 1.8 gives center y 0.9.
            Vector3 boxCenter = new Vector3(0, height / 2, 0);
            Vector3 boxSize = new Vector3(radius * 2, height, radius * 2);
            Gizmos.DrawCube(boxCenter, boxSize);
            Gizmos.DrawWireCube(boxCenter, boxSize);

            Gizmos.matrix = preTransform;

            Gizmos.color = Color.blue;
            // The line starts at 80% of the height, is drawn in world space after the matrix
            // reset, and is 0.5 units long.
            Vector3 from = this.transform.TransformPoint(new Vector3(0, height * 0.8f, 0));
            Gizmos.DrawLine(from, from + this.transform.forward * 0.5f);
        }
	}
}
