// Stand-in for Unity's UnityEngine.Object: identity, "destroyed == null" semantics, Destroy/Instantiate/Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		static int s_NextId;
		int m_InstanceID = ++s_NextId;
		internal bool m_Destroyed, m_Dying;
		string m_Name = "";

		public virtual string name { get => m_Name; set => m_Name = value; }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() => m_InstanceID;
		public override int GetHashCode() => m_InstanceID;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
		public override string ToString() => name + " (" + GetType().FullName + ")";

		static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;
		public static implicit operator bool(Object o) => !IsNull(o);
		public static bool operator ==(Object a, Object b)
		{
			if ((object)a == null) return IsNull(b);
			if ((object)b == null) return a.m_Destroyed;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);

		public static void Destroy(Object obj, float t = 0f) => PlayerLoop.Destroy(obj, t);
		/// <summary>
		/// allowDestroyingAssets is ignored here; Unity refuses to destroy an asset unless it is
		/// true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => PlayerLoop.DestroyNow(obj);
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target is Component c ? c.gameObject : target as GameObject;
			if (go) SceneManagement.SceneManager.MoveToDontDestroy(go.transform.root.gameObject);
		}

		public static T Instantiate<T>(T original) where T : Object => (T)PlayerLoop.Clone(original, null, false);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)PlayerLoop.Clone(original, parent, false);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)PlayerLoop.Clone(original, parent, worldPositionStays);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			T clone = (T)PlayerLoop.Clone(original, parent, false, true, position, rotation);
			return clone;
		}
		internal Object CloneShallow() { Object o = (Object)MemberwiseClone(); o.m_InstanceID = ++s_NextId; o.m_Destroyed = false; return o; }

		public static T FindObjectOfType<T>() where T : Object { T[] all = FindObjectsOfType<T>(); return all.Length > 0 ? all[0] : null; }
		public static T[] FindObjectsOfType<T>() where T : Object => Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
		public static Object FindObjectOfType(Type type) { Object[] all = FindObjectsOfType(type); return all.Length > 0 ? all[0] : null; }
		public static Object[] FindObjectsOfType(Type type) => PlayerLoop.FindObjects(type, false).ToArray();
	}
}
