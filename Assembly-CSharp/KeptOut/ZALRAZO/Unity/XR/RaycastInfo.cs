/*
 * Bundles a raycast hit with the side and pass that produced it; the properties forward to the
 * hit's fields.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public struct RaycastInfo
    {
        public RaycastHit hit;
		public Side side;
		public RaycastPass pass;

		public Collider collider { get { return hit.collider; } }

		public Vector3 point { get { return hit.point; } }

		public Vector3 normal { get { return hit.normal; } }

		public float distance { get { return hit.distance; } }
	}
}
