using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// A raycast hit with the side and the pass that produced it
	/// </summary>
	public struct RaycastInfo
	{
		/// <summary>
		/// The shortcuts below read from hit. side and pass record which ray produced the hit.
		/// </summary>
		public RaycastHit hit;
		public Side side;
		public RaycastPass pass;

		public Collider collider => hit.collider;

		public Vector3 point => hit.point;

		public Vector3 normal => hit.normal;

		public float distance => hit.distance;
	}
}
