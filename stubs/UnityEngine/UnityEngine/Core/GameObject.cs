// Stand-in for Unity's UnityEngine.GameObject: components, active state, tag/layer, Find.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal SceneData m_Scene;
		Transform m_Transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool active)
		{
			this.name = name;
			m_ActiveSelf = active;
			m_Scene = SceneManager.CreationScene();
			SetTransform(new Transform());
			PlayerLoop.s_GameObjects.Add(this);
		}
		internal void SetTransform(Transform t)
		{
			t.m_GameObject = this;
			if (m_Transform != null) { t.CopyFrom(m_Transform); m_Components[m_Components.IndexOf(m_Transform)] = t; m_Transform.m_Destroyed = true; }
			else m_Components.Insert(0, t);
			m_Transform = t;
		}

		public Transform transform => m_Transform;
		public GameObject gameObject => this;
		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy => m_ActiveSelf && !m_Destroyed && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy);
		/// <summary>
		/// Any int is stored as the layer here; Unity only accepts layers 0 to 31.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is stored and compared as a tag here; Unity rejects a tag that is not defined
		/// in its tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool CompareTag(string tag) => this.tag == tag;
		public Scene scene => new Scene(transform.root.gameObject.m_Scene);

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			m_ActiveSelf = value;
			PlayerLoop.SyncTree(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type) => PlayerLoop.AddComponent(this, type, true);

		public T GetComponent<T>() { foreach (Component c in m_Components) if (c is T t) return t; return default; }
		public Component GetComponent(Type type) { foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) return c; return null; }
		public Component GetComponent(string type) { foreach (Component c in m_Components) if (c.GetType().Name == type || c.GetType().FullName == type) return c; return null; }
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
		public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
		public T[] GetComponents<T>() { List<T> l = new List<T>(); GetComponents(l); return l.ToArray(); }
		public void GetComponents<T>(List<T> results) { results.Clear(); foreach (Component c in m_Components) if (c is T t) results.Add(t); }
		public Component[] GetComponents(Type type) => m_Components.FindAll(c => type.IsInstanceOfType(c)).ToArray();

		public T GetComponentInChildren<T>(bool includeInactive = false) { T[] a = GetComponentsInChildren<T>(includeInactive); return a.Length > 0 ? a[0] : default; }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { List<T> l = new List<T>(); Collect(this, includeInactive, l); return l.ToArray(); }
		static void Collect<T>(GameObject g, bool includeInactive, List<T> l)
		{
			if (!includeInactive && !g.activeInHierarchy) return;
			foreach (Component c in g.m_Components) if (c is T t) l.Add(t);
			foreach (Transform child in g.transform.m_Children.ToArray()) Collect(child.gameObject, includeInactive, l);
		}
		public T GetComponentInParent<T>(bool includeInactive = false) { T[] a = GetComponentsInParent<T>(includeInactive); return a.Length > 0 ? a[0] : default; }
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			List<T> l = new List<T>();
			for (Transform p = transform; p != null; p = p.m_Parent)
				if (includeInactive || p.gameObject.activeInHierarchy) foreach (Component c in p.gameObject.m_Components) if (c is T t) l.Add(t);
			return l.ToArray();
		}

		public static GameObject Find(string name)
		{
			string[] path = name.Trim('/').Split('/');
			foreach (GameObject g in PlayerLoop.s_GameObjects.ToArray())
			{
				if (!g.activeInHierarchy || g.name != path[0] || (path.Length > 1 && g.transform.m_Parent != null)) continue;
				Transform t = path.Length > 1 ? g.transform.Find(string.Join("/", path, 1, path.Length - 1)) : g.transform;
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			Type collider = type == PrimitiveType.Sphere ? typeof(SphereCollider) : type == PrimitiveType.Cube ? typeof(BoxCollider)
				: type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? typeof(CapsuleCollider) : typeof(MeshCollider);
			return new GameObject(type.ToString(), typeof(MeshFilter), typeof(MeshRenderer), collider);
		}
	}
}
