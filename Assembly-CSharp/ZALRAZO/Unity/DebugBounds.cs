/*
 * Draws the twelve edges of an axis-aligned Bounds for one frame with Debug.DrawLine, and calls to
 * it are compiled only when UNITY_EDITOR is defined. The six tempV points, together with min and
 * max, are the eight corners of the box.
 */
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace ZALRAZO.Unity
{
	public class DebugBounds
	{
		[Conditional("UNITY_EDITOR")]
		public static void Draw(Bounds bounds, Color lineColor)
		{
			Vector3 min = bounds.min;
			Vector3 max = bounds.max;

			Vector3 tempV1 = new Vector3(min.x, min.y, max.z);
			Vector3 tempV2 = new Vector3(min.x, max.y, min.z);
			Vector3 tempV3 = new Vector3(max.x, min.y, min.z);
			Vector3 tempV4 = new Vector3(min.x, max.y, max.z);
			Vector3 tempV5 = new Vector3(max.x, min.y, max.z);
			Vector3 tempV6 = new Vector3(max.x, max.y, min.z);

			// The lines draw the top face (y = max.y) first, then the bottom face, then the four
			// vertical edges.
			Debug.DrawLine(tempV4, max, lineColor);
			Debug.DrawLine(max, tempV6, lineColor);
			Debug.DrawLine(tempV6, tempV2, lineColor);
			Debug.DrawLine(tempV2, tempV4, lineColor);


			Debug.DrawLine(tempV1, tempV5, lineColor);
			Debug.DrawLine(tempV5, tempV3, lineColor);
			Debug.DrawLine(tempV3, min, lineColor);
			Debug.DrawLine(min, tempV1, lineColor);


			Debug.DrawLine(tempV4, tempV1, lineColor);
			Debug.DrawLine(max, tempV5, lineColor);
			Debug.DrawLine(tempV6, tempV3, lineColor);
			Debug.DrawLine(tempV2, min, lineColor);
		}
	}
}
