// Stand-in for Unity's UnityEngine.Vector2Int and Vector3Int: integer vectors.
using System;

namespace UnityEngine {
	[Serializable]
	public struct Vector2Int {
		public int x { get; set; }
		public int y { get; set; }
		public Vector2Int(int x, int y) { this.x = x; this.y = y; }
		public override string ToString() => $"({x}, {y})";
	}

	[Serializable]
	public struct Vector3Int {
		public int x { get; set; }
		public int y { get; set; }
		public int z { get; set; }
		public Vector3Int(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
		public override string ToString() => $"({x}, {y}, {z})";
	}
}
