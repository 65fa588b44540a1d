// Stand-in for Unity's renderers, MeshFilter and Mesh: hold materials, mesh data and bounds; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
		public bool receiveShadows = true;
		public LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes;
		public ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
		public int sortingLayerID;
		public int sortingOrder;
		/// <summary>
		/// This is only "enabled and active" here. Unity's isVisible is true only while some camera
		/// sees the renderer.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		public bool isPartOfStaticBatch { get { return false; } }

		Material[] _shared;
		bool _instanced;
		public Material[] sharedMaterials
		{
			get { if (_shared == null) _shared = new[] { new Material((Shader)null) { name = "Default-Material" } }; return (Material[])_shared.Clone(); }
			set { _shared = value == null ? new Material[0] : (Material[])value.Clone(); _instanced = false; }
		}
		public Material[] materials
		{
			get
			{
				Material[] m = sharedMaterials;
				if (!_instanced)
				{
					for (int i = 0; i < m.Length; i++) if (m[i] != null) m[i] = new Material(m[i]) { name = m[i].name + " (Instance)" };
					_shared = m; _instanced = true;
				}
				return (Material[])_shared.Clone();
			}
			set { sharedMaterials = value; _instanced = true; }
		}
		public Material sharedMaterial
		{
			get { Material[] m = sharedMaterials; return m.Length > 0 ? m[0] : null; }
			set { Material[] m = sharedMaterials; if (m.Length == 0) m = new Material[1]; m[0] = value; _shared = m; _instanced = false; }
		}
		public Material material
		{
			get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
			set { sharedMaterial = value; _instanced = true; }
		}

		protected virtual Mesh boundsMesh { get { MeshFilter f = GetComponent<MeshFilter>(); return f != null ? f.sharedMesh : null; } }
		public Bounds bounds
		{
			get
			{
				Mesh mesh = boundsMesh;
				if (mesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds lb = mesh.bounds; Matrix4x4 m = transform.localToWorldMatrix;
				Bounds b = new Bounds(m.MultiplyPoint3x4(lb.center), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(m.MultiplyPoint3x4(lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		protected override Mesh boundsMesh { get { return sharedMesh; } }
	}

	public class SpriteRenderer : Renderer { }

	public class MeshFilter : Component
	{
		Mesh _mesh;
		public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; } }
		public Mesh mesh { get { if (_mesh == null) _mesh = new Mesh(); return _mesh; } set { _mesh = value; } }
	}

	public static class SortingLayer
	{
		/// <summary>
		/// The id is returned unchanged here. Unity returns the layer's place in the sorting-layer
		/// order, which generally differs from its id.
		/// </summary>
		public static int GetLayerValueFromID(int id) { return id; }
	}

	public sealed class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
		Vector2[] _uv = new Vector2[0];
		Color[] _colors = new Color[0];
		readonly List<int[]> _subMeshes = new List<int[]> { new int[0] };
		readonly Dictionary<int, List<Vector3>> _uvChannels = new Dictionary<int, List<Vector3>>();

		public Bounds bounds { get; set; }
		/// <summary>
		/// This is always true here. Unity's value depends on the mesh's import or creation
		/// settings.
		/// </summary>
		public bool isReadable { get { return true; } }
		public int vertexCount { get { return _vertices.Length; } }
		public int vertexBufferCount { get { return 1; } }
		public int subMeshCount { get { return _subMeshes.Count; } set { while (_subMeshes.Count < value) _subMeshes.Add(new int[0]); if (_subMeshes.Count > value) _subMeshes.RemoveRange(value, _subMeshes.Count - value); } }
		public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = (Vector3[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])_normals.Clone(); } set { _normals = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])_colors.Clone(); } set { _colors = (Color[])value.Clone(); } }
		public int[] triangles
		{
			get { var all = new List<int>(); foreach (var s in _subMeshes) all.AddRange(s); return all.ToArray(); }
			set { _subMeshes.Clear(); _subMeshes.Add((int[])value.Clone()); }
		}
		public int[] GetTriangles(int submesh) { return (int[])_subMeshes[submesh].Clone(); }
		public void SetTriangles(int[] triangles, int submesh) { _subMeshes[submesh] = (int[])triangles.Clone(); }
		public void GetVertices(List<Vector3> result) { result.Clear(); result.AddRange(_vertices); }
		public void GetNormals(List<Vector3> result) { result.Clear(); result.AddRange(_normals); }
		public void SetUVs(int channel, List<Vector3> uvs) { _uvChannels[channel] = new List<Vector3>(uvs); }
		public void GetUVs(int channel, List<Vector3> result) { result.Clear(); if (_uvChannels.TryGetValue(channel, out var l)) result.AddRange(l); }

		public void RecalculateBounds()
		{
			if (_vertices.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(_vertices[0], Vector3.zero);
			foreach (var v in _vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void RecalculateNormals()
		{
			var n = new Vector3[_vertices.Length];
			int[] t = triangles;
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				Vector3 f = Vector3.Cross(_vertices[t[i + 1]] - _vertices[t[i]], _vertices[t[i + 2]] - _vertices[t[i]]);
				n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			_normals = n;
		}
		public void Clear() { _vertices = new Vector3[0]; _normals = new Vector3[0]; _uv = new Vector2[0]; _colors = new Color[0]; _subMeshes.Clear(); _subMeshes.Add(new int[0]); _uvChannels.Clear(); bounds = new Bounds(); }
	}
}
