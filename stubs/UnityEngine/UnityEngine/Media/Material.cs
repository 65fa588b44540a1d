// Stand-in for Unity's Material and Shader: a material is a bag of named properties; shaders are names only.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Find always returns a new shader here, even for a name that no shader has. Unity returns
	/// null when the shader is not found.
	/// </summary>
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
		public static int PropertyToID(string name)
		{
			if (!s_Ids.TryGetValue(name, out int id)) { id = s_Ids.Count + 1; s_Ids[name] = id; }
			return id;
		}
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		Dictionary<int, object> _bag = new Dictionary<int, object>();
		int _owner;
		Dictionary<int, object> _props { get { if (_owner != GetInstanceID()) { _bag = new Dictionary<int, object>(_bag); _owner = GetInstanceID(); } return _bag; } }
		public Shader shader;
		public int renderQueue = -1;

		public Material() : this((Shader)null) { }
		public Material(Shader shader) { _owner = GetInstanceID(); this.shader = shader; name = shader != null ? shader.name : "Material"; _props[Shader.PropertyToID("_Color")] = Color.white; }
		public Material(Material source)
		{
			_owner = GetInstanceID(); shader = source.shader; name = source.name; renderQueue = source.renderQueue;
			foreach (var kv in source._props) _props[kv.Key] = kv.Value;
		}

		T Get<T>(int id) { return _props.TryGetValue(id, out object v) && v is T t ? t : default(T); }
		public bool HasProperty(int nameID) { return _props.ContainsKey(nameID); }
		public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
		public void SetFloat(int nameID, float value) { _props[nameID] = value; }
		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public float GetFloat(int nameID) { return Get<float>(nameID); }
		public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
		public void SetInt(int nameID, int value) { _props[nameID] = (float)value; }
		public void SetInt(string name, int value) { SetInt(Shader.PropertyToID(name), value); }
		public int GetInt(int nameID) { return (int)GetFloat(nameID); }
		public int GetInt(string name) { return GetInt(Shader.PropertyToID(name)); }
		public void SetColor(int nameID, Color value) { _props[nameID] = value; }
		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public Color GetColor(int nameID) { return Get<Color>(nameID); }
		public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
		public void SetTexture(int nameID, Texture value) { _props[nameID] = value; }
		public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
		public Texture GetTexture(int nameID) { return Get<Texture>(nameID); }
		public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return Get<Vector2>(Shader.PropertyToID("_MainTex_Offset")); } set { _props[Shader.PropertyToID("_MainTex_Offset")] = value; } }
		public Vector2 mainTextureScale { get { return HasProperty("_MainTex_Scale") ? Get<Vector2>(Shader.PropertyToID("_MainTex_Scale")) : Vector2.one; } set { _props[Shader.PropertyToID("_MainTex_Scale")] = value; } }
	}
}
