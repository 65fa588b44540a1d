// Stand-in for the Addressables content catalog: the `Addressables/` data folder, one JSON file per address:
// {"address": "...", "guid": "...", "labels": [...], "type": "Full.Type.Name", "fields": {...}}  (an asset: ScriptableObject, Texture2D... ; no type = blank of the asked type)
// {"address": "...", "labels": [...], "name": "...", "components": ["Type", {"type": "Type", "fields": {...}}], "children": [{"name": ..., "components": [...], "children": [...]}]}  (a prefab)
// A field naming an Object takes an address, or "." / "./Child/Path" for an object or component inside the same prefab (a field typed Object gets that object's last component); null references are then filled by PlayerLoop.
// A UnityEvent field (e.g. a Button's "m_OnClick") takes {"persistent": [{"target": "./Path", "type": "Component.Type", "method": "Name", "argument": "1"}]}: its prefab-set calls.
// Folder: env ADDRESSABLES_PATH, else the first `Addressables/` found upward from the current directory or the program's directory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets {
	internal sealed class AddressablesEntry : IResourceLocation {
		public string address, guid, file;
		public string[] labels;
		public JsonElement json;
		public readonly Dictionary<Type, object> loaded = new Dictionary<Type, object>();
		public string PrimaryKey => address;
		public string InternalId => file;
		public Type ResourceType => AddressablesCatalog.KindOf(this);
	}

	internal static class AddressablesCatalog {
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static List<AddressablesEntry> _entries;
		static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
		static GameObject _holder;
		static Transform _root;

		public static string Folder() {
			string env = Environment.GetEnvironmentVariable("ADDRESSABLES_PATH");
			if (!string.IsNullOrEmpty(env)) return env;
			foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
					if (Directory.Exists(Path.Combine(d.FullName, "Addressables"))) return Path.Combine(d.FullName, "Addressables");
			return null;
		}

		static List<AddressablesEntry> Entries {
			get {
				if (_entries != null) return _entries;
				_entries = new List<AddressablesEntry>();
				string dir = Folder();
				if (dir == null || !Directory.Exists(dir)) { Debug.LogWarning("Addressables: no Addressables data folder found"); return _entries; }
				foreach (string f in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)) {
					try {
						JsonElement j = JsonDocument.Parse(File.ReadAllText(f), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }).RootElement;
						_entries.Add(new AddressablesEntry { file = f, json = j, address = Str(j, "address") ?? Path.GetFileNameWithoutExtension(f), guid = Str(j, "guid"),
							labels = j.TryGetProperty("labels", out JsonElement l) ? l.EnumerateArray().Select(x => x.GetString()).ToArray() : new string[0] });
					} catch (Exception ex) { Debug.LogError("Addressables: cannot read " + f + ": " + ex.Message); }
				}
				return _entries;
			}
		}

		static string Str(JsonElement j, string name) => j.ValueKind == JsonValueKind.Object && j.TryGetProperty(name, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
		public static bool Has(string key) => !string.IsNullOrEmpty(key) && Find(key).Count > 0;
		public static List<AddressablesEntry> Find(string key) => Entries.Where(e => e.address == key || (e.guid != null && e.guid == key) || e.labels.Contains(key)).ToList();

		public static Type KindOf(AddressablesEntry e) {
			string tn = Str(e.json, "type");
			if (tn != null) return FindType(tn);
			return e.json.TryGetProperty("components", out _) || e.json.TryGetProperty("children", out _) ? typeof(GameObject) : null;
		}

		public static object Load(string key, Type want) {
			if (string.IsNullOrEmpty(key)) return null;
			foreach (AddressablesEntry e in Find(key)) { object o = Load(e, want); if (o != null) return o; }
			return null;
		}

		public static object Load(AddressablesEntry e, Type want) {
			Type kind = KindOf(e) ?? (Str(e.json, "type") == null ? want : null);
			if (kind == null || kind.IsAbstract || kind.IsInterface) return null;
			// Kept per type, so repeated loads return the same object until it is destroyed;
			// Addressables also reuses a loaded asset but unloads it once all its handles are
			// released.
			if (!e.loaded.TryGetValue(kind, out object o) || o is Object u && u == null) e.loaded[kind] = o = Build(e, kind);
			if (o is GameObject go && typeof(Component).IsAssignableFrom(want)) return go.GetComponent(want);
			return want.IsInstanceOfType(o) ? o : null;
		}

		static object Build(AddressablesEntry e, Type kind) {
			if (kind == typeof(GameObject)) {
				// Prefab templates are inactive scene objects under a DontDestroyOnLoad holder,
				// unlike Addressables prefabs, which are assets outside any scene.
				if (_holder == null) { _holder = new GameObject("[Addressables templates]"); _holder.SetActive(false); Object.DontDestroyOnLoad(_holder); }
				var pending = new List<KeyValuePair<Component, JsonElement>>();
				GameObject go = BuildGameObject(e.json, _holder.transform, e.address, pending);
				Transform prev = _root;
				_root = go.transform;
				try {
					foreach (var p in pending) if (p.Value.ValueKind == JsonValueKind.Object) Fill(p.Key, p.Value);
					foreach (var p in pending) if (!(p.Key is Transform)) PlayerLoop.FillSerializedFields(p.Key);
				} finally { _root = prev; }
				return go;
			}
			object o = Blank(kind);
			if (o is Object uo) uo.name = e.address;
			if (e.json.TryGetProperty("fields", out JsonElement f)) Fill(o, f);
			return o;
		}

		static GameObject BuildGameObject(JsonElement j, Transform parent, string name, List<KeyValuePair<Component, JsonElement>> pending) {
			bool rect = j.TryGetProperty("components", out JsonElement cs) && cs.EnumerateArray().Any(c => FindType(c.ValueKind == JsonValueKind.String ? c.GetString() : Str(c, "type")) == typeof(RectTransform));
			GameObject go = rect ? new GameObject(Str(j, "name") ?? name, typeof(RectTransform)) : new GameObject(Str(j, "name") ?? name);
			go.transform.SetParent(parent, false);
			if (j.TryGetProperty("active", out JsonElement a) && a.ValueKind == JsonValueKind.False) go.SetActive(false);
			if (cs.ValueKind == JsonValueKind.Array)
				foreach (JsonElement c in cs.EnumerateArray()) {
					string tn = c.ValueKind == JsonValueKind.String ? c.GetString() : Str(c, "type");
					Type t = FindType(tn);
					if (t == null || !typeof(Component).IsAssignableFrom(t)) { Debug.LogWarning("Addressables: unknown component type " + tn); continue; }
					Component comp = go.GetComponent(t);
					if (comp == null || !typeof(Transform).IsAssignableFrom(t)) comp = go.AddComponent(t);
					if (comp != null) pending.Add(new KeyValuePair<Component, JsonElement>(comp, c.ValueKind == JsonValueKind.Object && c.TryGetProperty("fields", out JsonElement f) ? f : default));
				}
			if (j.TryGetProperty("children", out JsonElement ch))
				foreach (JsonElement c in ch.EnumerateArray()) BuildGameObject(c, go.transform, "GameObject", pending);
			return go;
		}

		public static Type FindType(string name) {
			if (string.IsNullOrEmpty(name)) return null;
			if (_types.TryGetValue(name, out Type t)) return t;
			Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
			t = asms.Select(a => a.GetType(name)).FirstOrDefault(x => x != null);
			if (t == null)
				foreach (Assembly a in asms) {
					Type[] all;
					try { all = a.GetTypes(); } catch (ReflectionTypeLoadException ex) { all = ex.Types.Where(x => x != null).ToArray(); }
					if ((t = all.FirstOrDefault(x => x.Name == name)) != null) break;
				}
			return _types[name] = t;
		}

		public static object Blank(Type t) {
			if (t.IsValueType) return Activator.CreateInstance(t);
			if (typeof(ScriptableObject).IsAssignableFrom(t)) return ScriptableObject.CreateInstance(t);
			ConstructorInfo c = t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			if (c == null) return RuntimeHelpers.GetUninitializedObject(t);
			return c.Invoke(c.GetParameters().Select(p => p.ParameterType == typeof(int) ? 1 : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
		}

		static void Fill(object target, JsonElement fields) {
			foreach (JsonProperty p in fields.EnumerateObject()) {
				FieldInfo f = null;
				for (Type t = target.GetType(); t != null && f == null; t = t.BaseType) f = t.GetField(p.Name, Fields);
				if (f == null) { Debug.LogWarning("Addressables: no field " + p.Name + " on " + target.GetType()); continue; }
				f.SetValue(target, Convert(p.Value, f.FieldType));
			}
		}

		static object Convert(JsonElement v, Type t) {
			if (v.ValueKind == JsonValueKind.Null) return null;
			if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
			if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText(), t, CultureInfo.InvariantCulture);
			if (t.IsArray) {
				object[] items = v.EnumerateArray().Select(x => Convert(x, t.GetElementType())).ToArray();
				Array arr = Array.CreateInstance(t.GetElementType(), items.Length);
				for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
				return arr;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList list = (IList)Activator.CreateInstance(t);
				foreach (JsonElement x in v.EnumerateArray()) list.Add(Convert(x, t.GetGenericArguments()[0]));
				return list;
			}
			if (typeof(Object).IsAssignableFrom(t)) {
				string s = v.ValueKind == JsonValueKind.String ? v.GetString() : null;
				if (s == null || _root == null || !(s == "." || s.StartsWith("./"))) return s == null ? null : Load(s, t);
				Transform tr = s == "." ? _root : _root.Find(s.Substring(2));
				if (tr != null && t == typeof(Object)) return tr.GetComponents<Component>().Last();
				return tr == null ? null : t == typeof(GameObject) ? tr.gameObject : (object)tr.GetComponent(t);
			}
			if (v.ValueKind == JsonValueKind.String) return Activator.CreateInstance(t, v.GetString());
			object o = Blank(t);
			Fill(o, v);
			return o;
		}
	}
}
