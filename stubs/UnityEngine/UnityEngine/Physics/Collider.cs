// Stand-in for Unity's colliders (Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider) and Collision: shapes held as set; bounds from the shape and transform.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		internal virtual Vector3 localCenter => Vector3.zero;
		internal virtual Vector3 localSize => Vector3.zero;
		/// <summary>
		/// Rotation is ignored here, so a turned shape keeps its unrotated extents. Unity's world
		/// bounds enclose the rotated shape.
		/// </summary>
		public Bounds bounds => new Bounds(transform.TransformPoint(localCenter), Vector3.Scale(localSize, transform.lossyScale));
		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Bounds b = bounds;
			Vector3 lo = b.min, hi = b.max;
			return new Vector3(Mathf.Clamp(position.x, lo.x, hi.x), Mathf.Clamp(position.y, lo.y, hi.y), Mathf.Clamp(position.z, lo.z, hi.z));
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Vector3 localCenter => center;
		internal override Vector3 localSize => size;
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal override Vector3 localCenter => center;
		internal override Vector3 localSize => Vector3.one * (2f * radius);
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;
		internal override Vector3 localCenter => center;
		internal override Vector3 localSize
		{
			get
			{
				float d = 2f * radius, h = Mathf.Max(height, d);
				return direction == 0 ? new Vector3(h, d, d) : direction == 2 ? new Vector3(d, d, h) : new Vector3(d, h, d);
			}
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
	}

	public class Collision
	{
		public Collider collider { get; set; }
		public Rigidbody rigidbody { get; set; }
	}
}
