// Stand-in for Unity's player loop: frames, messages, coroutines, destruction, cloning and scene-object creation (used by the Player and tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
#pragma warning disable SYSLIB0050

namespace UnityEngine
{
	public static class PlayerLoop
	{
		/// <summary>Seconds per frame; 0 uses the wall clock.</summary>
		public static float frameDelta;
		/// <summary>Depth of serialized references filled by CreateSceneObject.</summary>
		public static int fillDepth = 3;
		public static bool quitRequested;
		public static readonly List<string> openedUrls = new List<string>();
		public static string dataRoot = Environment.GetEnvironmentVariable("UNITY_PLAYER_ROOT") ?? Path.Combine(AppContext.BaseDirectory, "PlayerData");

		internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		internal static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
		internal static bool s_Playing = true;
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<(Object obj, float time)> s_Destroy = new List<(Object, float)>();
		static readonly List<GameObject> s_Pending = new List<GameObject>();
		static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
		static Stopwatch s_Clock = Stopwatch.StartNew();
		static float s_LastReal;
		static List<Type> s_Types;

		sealed class MainThreadContext : System.Threading.SynchronizationContext
		{
			internal readonly System.Collections.Concurrent.ConcurrentQueue<(System.Threading.SendOrPostCallback, object)> m_Queue = new System.Collections.Concurrent.ConcurrentQueue<(System.Threading.SendOrPostCallback, object)>();
			public override void Post(System.Threading.SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state));
			public override System.Threading.SynchronizationContext CreateCopy() => this;
		}
		static readonly MainThreadContext s_Context = new MainThreadContext();
		/// <summary>Makes the calling thread the main thread: await continuations come back to it during RunFrame, as in Unity.</summary>
		static void Attach() { if (System.Threading.SynchronizationContext.Current != s_Context) System.Threading.SynchronizationContext.SetSynchronizationContext(s_Context); }
		static void RunPosted()
		{
			int n = s_Context.m_Queue.Count;
			while (n-- > 0 && s_Context.m_Queue.TryDequeue(out var item))
				try { item.Item1(item.Item2); } catch (Exception e) { Debug.LogException(e); }
		}
		/// <summary>
		/// With a fixed frameDelta this is the summed unscaled frame time, so it stands still
		/// between frames; Unity's real-time clock keeps running.
		/// </summary>
		internal static float RealTime() => frameDelta > 0f ? Time.s_Unscaled : (float)s_Clock.Elapsed.TotalSeconds;
		internal static string Hash(string s) => BitConverter.ToString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLowerInvariant();

		// ---- frame ----
		public static void RunFrames(int count) { for (int i = 0; i < count; i++) RunFrame(); }
		public static void RunFrame()
		{
			Attach();
			float now = (float)s_Clock.Elapsed.TotalSeconds;
			float dt = frameDelta > 0f ? frameDelta : Math.Min(now - s_LastReal, Time.maximumDeltaTime);
			s_LastReal = now;
			Time.s_Frame++;
			Time.s_UnscaledDelta = dt; Time.s_Unscaled += dt;
			Time.s_Delta = dt * Time.timeScale; Time.s_Time += Time.s_Delta;

			foreach (AsyncOperation op in s_Operations.ToArray())
			{
				if (op.m_Frame >= Time.frameCount) continue;
				op.progress = Math.Max(op.progress, 0.9f);
				if (!op.allowSceneActivation) continue;
				s_Operations.Remove(op);
				try { op.m_Activate?.Invoke(op); } catch (Exception e) { Debug.LogException(e); }
				op.Complete();
			}
			if (Time.s_FixedTime < Time.s_Time - Time.maximumDeltaTime) Time.s_FixedTime = Time.s_Time - Time.maximumDeltaTime;
			Time.s_InFixed = true;
			try { while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time) { Time.s_FixedTime += Time.fixedDeltaTime; Each("FixedUpdate"); } }
			finally { Time.s_InFixed = false; }
			// Start runs after this frame's FixedUpdate steps, and Each skips unstarted
			// behaviours, so a new behaviour's first FixedUpdate comes a frame later; in Unity,
			// Start runs before FixedUpdate.
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (b.m_Live && !b.m_Started)
				{
					b.m_Started = true;
					if (Send(b, "Start") is IEnumerator e) StartCoroutine(b, e);
				}
			Each("Update");
			RunPosted();
			StepCoroutines(false);
			Each("LateUpdate");
			StepCoroutines(true);
			foreach (var d in s_Destroy.ToArray()) if (d.time <= Time.s_Time) { s_Destroy.Remove(d); DestroyNow(d.obj); }
		}
		static void Each(string message)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray()) if (b.m_Live && b.m_Started) Send(b, message);
		}

		/// <summary>Ends play as Unity does on quit: OnApplicationQuit, then every object destroyed, then PlayerPrefs saved.</summary>
		public static void Shutdown()
		{
			foreach (GameObject g in s_GameObjects.ToArray()) foreach (Component c in g.m_Components.ToArray()) if (c is MonoBehaviour b && b.m_Awoken) Send(b, "OnApplicationQuit");
			s_Playing = false;
			foreach (GameObject g in s_GameObjects.ToArray()) if (g.transform.parent == null) DestroyNow(g);
			PlayerPrefs.Save();
		}

		/// <summary>Clears every object, scene and clock (for tests).</summary>
		public static void Reset()
		{
			foreach (GameObject g in s_GameObjects.ToArray()) if (g && g.transform.parent == null) DestroyNow(g);
			s_GameObjects.Clear(); s_Behaviours.Clear(); s_Coroutines.Clear(); s_Destroy.Clear(); s_Operations.Clear(); s_Pending.Clear(); openedUrls.Clear();
			SceneManager.Reset(); PlayerPrefs.Forget();
			Time.s_Time = Time.s_Delta = Time.s_Unscaled = Time.s_UnscaledDelta = Time.s_FixedTime = Time.s_LevelLoad = 0f; Time.s_Frame = 0; Time.timeScale = 1f;
			s_Clock = Stopwatch.StartNew(); s_LastReal = 0f; quitRequested = false; s_Playing = true;
		}

		/// <summary>Runs the [RuntimeInitializeOnLoadMethod] methods of an assembly: before the scene (beforeSceneLoad) or after it.</summary>
		public static void RunInitializers(Assembly assembly, bool beforeSceneLoad)
		{
			var methods = from t in Types(assembly) from m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						  let a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() where a != null && m.GetParameters().Length == 0
						  where (a.loadType != RuntimeInitializeLoadType.AfterSceneLoad) == beforeSceneLoad
						  orderby a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad select m;
			Attach();
			foreach (MethodInfo m in methods.ToList())
				try { m.Invoke(null, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}
		static Type[] Types(Assembly a) { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } }

		// ---- messages and lifecycle ----
		internal static object Send(Object target, string message, params object[] args)
		{
			Attach();
			Type type = target.GetType();
			if (!s_Methods.TryGetValue((type, message), out MethodInfo method))
			{
				for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
				s_Methods[(type, message)] = method;
			}
			if (method == null) return null;
			try { return method.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException, target); }
			return null;
		}
		internal static void Wake(ScriptableObject so) { Send(so, "Awake"); Send(so, "OnEnable"); }
		internal static void Sync(Component c)
		{
			if (!(c is MonoBehaviour b) || b.m_Destroyed || b.m_GameObject == null) return;
			GameObject g = b.m_GameObject;
			if (!b.m_Dying && !b.m_Awoken && g.activeInHierarchy) { b.m_Awoken = true; Send(b, "Awake"); }
			bool on = !b.m_Dying && b.m_Enabled && g.activeInHierarchy;
			if (on && !b.m_Live) { b.m_Live = true; s_Behaviours.Add(b); Send(b, "OnEnable"); }
			else if (!on && b.m_Live) { b.m_Live = false; s_Behaviours.Remove(b); Send(b, "OnDisable"); }
			if (b.m_Dying || !g.activeInHierarchy) StopCoroutines(b, r => true);
		}
		internal static void SyncTree(GameObject g)
		{
			foreach (Component c in g.m_Components.ToArray()) Sync(c);
			foreach (Transform t in g.transform.m_Children.ToArray()) SyncTree(t.gameObject);
		}
		internal static Component AddComponent(GameObject g, Type type, bool sync)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (!type.IsInstanceOfType(g.transform)) g.SetTransform(new RectTransform());
				return g.transform;
			}
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (t != null && !t.IsAbstract && g.GetComponent(t) == null) AddComponent(g, t, sync);
			Component c;
			try { c = (Component)Activator.CreateInstance(type, true); }
			catch (Exception e) { Debug.LogException(e is TargetInvocationException ? e.InnerException : e); return null; }
			c.m_GameObject = g;
			g.m_Components.Add(c);
			if (sync) Sync(c);
			return c;
		}
		internal static void SetScene(GameObject g, SceneData scene)
		{
			g.m_Scene = scene;
			foreach (Transform t in g.transform.m_Children) SetScene(t.gameObject, scene);
		}
		internal static int RootIndex(Transform t) => s_GameObjects.FindAll(g => g.transform.parent == null && g.m_Scene == t.gameObject.m_Scene).IndexOf(t.gameObject);
		internal static List<Object> FindObjects(Type type, bool includeInactive)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject g in s_GameObjects)
			{
				if (!includeInactive && !g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) found.Add(g);
				foreach (Component c in g.m_Components) if (type.IsInstanceOfType(c)) found.Add(c);
			}
			return found;
		}

		// ---- destruction ----
		internal static void Destroy(Object obj, float t)
		{
			if (obj) s_Destroy.Add((obj, Time.s_Time + t));
		}
		internal static void DestroyNow(Object obj)
		{
			if (!obj || obj.m_Dying) return;
			if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
			if (obj is GameObject g)
			{
				List<GameObject> tree = new List<GameObject>();
				Collect(g, tree);
				foreach (GameObject x in tree) { x.m_Dying = true; foreach (Component c in x.m_Components) c.m_Dying = true; }
				foreach (GameObject x in tree) foreach (Component c in x.m_Components.ToArray()) Sync(c);
				foreach (GameObject x in tree) foreach (Component c in x.m_Components.ToArray()) if (c is MonoBehaviour b && b.m_Awoken) Send(b, "OnDestroy");
				g.transform.m_Parent?.m_Children.Remove(g.transform);
				foreach (GameObject x in tree) { x.m_Destroyed = true; s_GameObjects.Remove(x); foreach (Component c in x.m_Components) c.m_Destroyed = true; }
			}
			else if (obj is Component c)
			{
				c.m_Dying = true;
				Sync(c);
				if (c is MonoBehaviour b && b.m_Awoken) Send(b, "OnDestroy");
				c.m_GameObject.m_Components.Remove(c);
				c.m_Destroyed = true;
			}
			else obj.m_Destroyed = true;
		}
		static void Collect(GameObject g, List<GameObject> tree)
		{
			tree.Add(g);
			foreach (Transform t in g.transform.m_Children) Collect(t.gameObject, tree);
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { m_Owner = owner, m_Root = routine };
			co.m_Stack.Push(routine);
			s_Coroutines.Add(co);
			Step(co);
			return co;
		}
		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in s_Coroutines.ToArray()) if (co.m_Owner == (object)owner && match(co)) Finish(co);
		}
		static void Finish(Coroutine co) { co.m_Done = true; s_Coroutines.Remove(co); }
		static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Done || co.m_EndOfFrame != endOfFrame || (co.m_StepFrame == Time.frameCount && !endOfFrame)) continue;
				if (co.m_Wait != null && co.m_Wait()) continue;
				Step(co);
			}
		}
		static void Step(Coroutine co)
		{
			co.m_StepFrame = Time.frameCount;
			co.m_Wait = null; co.m_EndOfFrame = false;
			while (!co.m_Done)
			{
				IEnumerator top = co.m_Stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e, co.m_Owner); Finish(co); return; }
				if (!more)
				{
					co.m_Stack.Pop();
					if (co.m_Stack.Count == 0) { Finish(co); return; }
					continue;
				}
				object y = top.Current;
				switch (y)
				{
					case IEnumerator nested: co.m_Stack.Push(nested); continue;
					case WaitForSeconds w: float end = Time.s_Time + w.m_Seconds; co.m_Wait = () => Time.s_Time < end; return;
					case WaitForEndOfFrame _: co.m_EndOfFrame = true; return;
					case Coroutine other: co.m_Wait = () => !other.m_Done; return;
					case AsyncOperation op: co.m_Wait = () => !op.isDone; return;
					default: return;
				}
			}
		}

		// ---- cloning ----
		internal static Object Clone(Object original, Transform parent, bool worldStays, bool setPose = false, Vector3 position = default, Quaternion rotation = default)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			// Objects outside a scene, such as ScriptableObjects, are copied member by member, so
			// their lists and arrays are shared with the original; Unity copies their serialized
			// data instead.
			if (src == null) { Object o = original.CloneShallow(); o.name = original.name + "(Clone)"; return o; }
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CloneTree(src, map);
			foreach (var pair in map) if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map, 0);
			root.name = src.name + "(Clone)";
			Transform rt = root.transform;
			if (setPose) { rt.position = position; rt.rotation = rotation; rt.SetParent(parent, true); }
			else if (parent == null || worldStays) { rt.position = src.transform.position; rt.rotation = src.transform.rotation; rt.localScale = src.transform.lossyScale; rt.SetParent(parent, true); }
			else rt.SetParent(parent, false);
			root.m_ActiveSelf = src.m_ActiveSelf;
			SyncTree(root);
			return map[original];
		}
		static GameObject CloneTree(GameObject s, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(s.name, false) { layer = s.layer, tag = s.tag, hideFlags = s.hideFlags };
			if (s.transform is RectTransform) g.SetTransform(new RectTransform());
			g.transform.CopyFrom(s.transform);
			map[s] = g; map[s.transform] = g.transform;
			foreach (Component c in s.m_Components)
			{
				if (c is Transform) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.m_GameObject = g;
				if (c is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
				g.m_Components.Add(n);
				map[c] = n;
			}
			foreach (Transform t in s.transform.m_Children)
			{
				GameObject child = CloneTree(t.gameObject, map);
				child.m_ActiveSelf = t.gameObject.m_ActiveSelf;
				child.transform.m_Parent = g.transform;
				g.transform.m_Children.Add(child.transform);
			}
			return g;
		}
		static bool StandIn(Type t) => t.Assembly == typeof(Object).Assembly;
		static bool Serialized(FieldInfo f) => !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || StandIn(f.DeclaringType)) && CanSerialize(f.FieldType);
		static bool CanSerialize(Type t)
		{
			if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && CanSerialize(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return CanSerialize(t.GetGenericArguments()[0]);
			return t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
		}
		static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Serialized(f)) yield return f;
		}
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in Fields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
		}
		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			// A null field of a [Serializable] class stays null in the clone; Unity's serializer
			// gives such a field a new default instance.
			if (v == null || v is string || v.GetType().IsValueType) return v;
			if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
			if (v is Array a)
			{
				Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth), i);
				return n;
			}
			if (v is IList l)
			{
				IList n = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in l) n.Add(CopyValue(e, map, depth));
				return n;
			}
			if (depth >= 10) return v;
			object copy = Activator.CreateInstance(v.GetType(), true);
			CopyFields(v, copy, map, depth + 1);
			return copy;
		}

		// ---- scene objects with their serialized references filled ----
		/// <summary>Creates a GameObject with the component (after the `with` components), fills its null serialized references, then wakes it (Awake/OnEnable).</summary>
		public static GameObject CreateSceneObject(Type rootComponent, params Type[] with)
		{
			GameObject g = new GameObject(rootComponent.Name, false);
			foreach (Type t in with) AddComponent(g, t, false);
			AddComponent(g, rootComponent, false);
			foreach (Component c in g.m_Components.ToArray()) Fill(c, g, 0, new HashSet<Type> { rootComponent });
			if (SceneManager.Building) s_Pending.Add(g);
			else { g.m_ActiveSelf = true; SyncTree(g); }
			return g;
		}
		/// <summary>Fills the null serialized references of a component (for prefab/addressable loaders), then wakes what was added.</summary>
		public static void FillSerializedFields(Component c)
		{
			Fill(c, c.gameObject, 0, new HashSet<Type> { c.GetType() });
			SyncTree(c.gameObject);
		}
		internal static void ActivatePending()
		{
			foreach (GameObject g in s_Pending.ToArray()) g.m_ActiveSelf = true;
			foreach (GameObject g in s_Pending.ToArray()) SyncTree(g);
			s_Pending.Clear();
		}
		static void Fill(object target, GameObject host, int depth, HashSet<Type> chain)
		{
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				if (StandIn(f.DeclaringType) || f.GetValue(target) != null || f.FieldType.IsValueType) continue;
				object v = MakeValue(f, host, depth, chain);
				if (v != null) f.SetValue(target, v);
			}
		}
		static object MakeValue(FieldInfo f, GameObject host, int depth, HashSet<Type> chain)
		{
			Type t = f.FieldType;
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
			Type concrete = Concrete(f);
			if (concrete == null || depth >= fillDepth || chain.Contains(concrete)) return null;
			chain.Add(concrete);
			try
			{
				if (concrete == typeof(GameObject) || typeof(Component).IsAssignableFrom(concrete))
				{
					GameObject child = host.transform is RectTransform ? new GameObject(f.Name.TrimStart('_'), typeof(RectTransform)) : new GameObject(f.Name.TrimStart('_'));
					child.transform.SetParent(host.transform, false);
					if (concrete == typeof(GameObject)) return child;
					Component c = AddComponent(child, concrete, false);
					foreach (Component x in child.m_Components.ToArray()) Fill(x, child, depth + 1, chain);
					return c;
				}
				if (typeof(Object).IsAssignableFrom(concrete))
				{
					if (concrete.GetConstructor(Type.EmptyTypes) == null) return null;
					object o = Activator.CreateInstance(concrete);
					if (o is ScriptableObject so) { Fill(so, host, depth + 1, chain); Wake(so); }
					return o;
				}
				if (concrete.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
				object plain = Activator.CreateInstance(concrete, true);
				Fill(plain, host, depth + 1, chain);
				return plain;
			}
			catch (Exception e) { Debug.LogException(e is TargetInvocationException ? e.InnerException : e); return null; }
			finally { chain.Remove(concrete); }
		}
		static Type Concrete(FieldInfo f)
		{
			Type t = f.FieldType;
			List<Type> needs = new List<Type>();
			foreach (object a in f.GetCustomAttributes(true))
				foreach (FieldInfo af in a.GetType().GetFields())
				{
					object v = af.GetValue(a);
					if (v is Type it && it.IsInterface) needs.Add(it);
					if (v is Type[] its) needs.AddRange(its.Where(x => x != null && x.IsInterface));
				}
			bool vague = t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);
			if (needs.Count == 0 && !t.IsAbstract && !vague) return t;
			if (needs.Count == 0 && vague) return null;
			if (s_Types == null)
				s_Types = AppDomain.CurrentDomain.GetAssemblies().Where(a => a == typeof(Object).Assembly || a.GetReferencedAssemblies().Any(n => n.Name == "UnityEngine"))
					.SelectMany(Types).Where(x => typeof(Object).IsAssignableFrom(x) && !x.IsAbstract && !x.ContainsGenericParameters).OrderBy(x => x.FullName).ToList();
			return s_Types.FirstOrDefault(x => t.IsAssignableFrom(x) && needs.All(i => i.IsAssignableFrom(x)) && x.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null);
		}
	}
}
