// Stand-in for Unity's UnityEngine.GeometryUtility: camera frustum planes and box-in-frustum test.
namespace UnityEngine {
	public static class GeometryUtility {
		public static Plane[] CalculateFrustumPlanes(Camera camera) {
			Plane[] planes = new Plane[6];
			CalculateFrustumPlanes(camera, planes);
			return planes;
		}

		// Order as Unity: left, right, bottom, top, near, far; normals point inside.
		public static void CalculateFrustumPlanes(Camera camera, Plane[] planes) {
			Matrix4x4 m = camera.projectionMatrix * camera.worldToCameraMatrix;
			for (int i = 0; i < 6; i++) {
				int row = i / 2;
				float s = i % 2 == 0 ? 1f : -1f;
				Vector3 n = new Vector3(m[3, 0] + s * m[row, 0], m[3, 1] + s * m[row, 1], m[3, 2] + s * m[row, 2]);
				float d = m[3, 3] + s * m[row, 3], len = n.magnitude;
				planes[i] = new Plane(n, len > 0f ? d / len : d);
			}
		}

		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds) {
			Vector3 c = bounds.center, e = bounds.extents;
			foreach (Plane p in planes) {
				Vector3 n = p.normal;
				float r = e.x * System.Math.Abs(n.x) + e.y * System.Math.Abs(n.y) + e.z * System.Math.Abs(n.z);
				if (p.GetDistanceToPoint(c) + r < 0f) return false;
			}
			return true;
		}
	}
}
