using UnityEngine;

namespace ZALRAZO.Unity
{
	/// <summary>
	/// Plane and segment geometry; plane normals are expected to be unit length.
	/// </summary>
	public static class Math3d
	{
		/// <summary>
		/// Normal of the plane through a, b and c (a right-handed turn a-b-c faces it), and their centre as its point.
		/// </summary>
		public static void PlaneFrom3Points(out Vector3 planeNormal, out Vector3 planePoint, Vector3 a, Vector3 b, Vector3 c)
		{
			planeNormal = Vector3.Cross(b - a, c - a).normalized;
			planePoint = (a + b + c) / 3f;
		}

		public static Vector3 ProjectPointOnPlane(Vector3 planeNormal, Vector3 planePoint, Vector3 point)
		{
			return point - Vector3.Dot(point - planePoint, planeNormal) * planeNormal;
		}

		/// <summary>
		/// Where the line through p1 and p2 meets the plane; true only when that point lies between p1 and p2. A line parallel to the plane gives zero and false.
		/// </summary>
		public static bool PlaneSegmentIntersection(out Vector3 intersection, Vector3 p1, Vector3 p2, Vector3 planeNormal, Vector3 planePoint)
		{
			float d1 = Vector3.Dot(p1 - planePoint, planeNormal);
			float d2 = Vector3.Dot(p2 - planePoint, planeNormal);
			if (Mathf.Approximately(d1, d2))
			{
				intersection = Vector3.zero;
				return false;
			}
			float t = d1 / (d1 - d2);
			intersection = p1 + (p2 - p1) * t;
			return t >= 0f && t <= 1f;
		}
	}
}
