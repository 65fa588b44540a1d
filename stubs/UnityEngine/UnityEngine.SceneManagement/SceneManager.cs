// Stand-in for Unity's UnityEngine.SceneManagement: a scene is a named set of root GameObjects; the Player registers the builders of the scenes it knows.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }
	public enum LocalPhysicsMode { None = 0, Physics2D = 1, Physics3D = 2 }

	public struct LoadSceneParameters
	{
		public LoadSceneMode loadSceneMode;
		public LocalPhysicsMode localPhysicsMode;
		public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; localPhysicsMode = LocalPhysicsMode.None; }
		public LoadSceneParameters(LoadSceneMode mode, LocalPhysicsMode physicsMode) { loadSceneMode = mode; localPhysicsMode = physicsMode; }
	}

	internal sealed class SceneData
	{
		static int s_NextHandle;
		internal readonly int handle = ++s_NextHandle;
		internal string name;
		internal int buildIndex;
		internal bool loaded = true;
	}

	public struct Scene : IEquatable<Scene>
	{
		readonly SceneData m_Data;
		internal Scene(SceneData data) { m_Data = data; }
		public string name => m_Data?.name;
		/// <summary>
		/// Returns the name; in Unity the path is the scene's asset path.
		/// </summary>
		public string path => m_Data?.name;
		public int buildIndex => m_Data?.buildIndex ?? -1;
		public int handle => m_Data?.handle ?? 0;
		public bool isLoaded => m_Data != null && m_Data.loaded;
		public bool IsValid() => m_Data != null;
		public GameObject[] GetRootGameObjects()
		{
			SceneData d = m_Data;
			return PlayerLoop.s_GameObjects.FindAll(g => g.m_Scene == d && g.transform.parent == null).ToArray();
		}
		public bool Equals(Scene other) => m_Data == other.m_Data;
		public override bool Equals(object obj) => obj is Scene s && Equals(s);
		public override int GetHashCode() => handle;
		public static bool operator ==(Scene a, Scene b) => a.m_Data == b.m_Data;
		public static bool operator !=(Scene a, Scene b) => a.m_Data != b.m_Data;
	}

	public static class SceneManager
	{
		/// <summary>The scenes in build order: name and the builder that creates its root objects (set by the Player).</summary>
		public static readonly List<(string name, Action build)> scenesInBuild = new List<(string name, Action build)>();
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		internal static readonly List<SceneData> s_Loaded = new List<SceneData>();
		static SceneData s_Active, s_Target, s_DontDestroy;

		internal static bool Building => s_Target != null;
		internal static SceneData CreationScene()
		{
			if (s_Target != null) return s_Target;
			if (s_Active == null) { s_Active = new SceneData { name = "Untitled", buildIndex = -1 }; s_Loaded.Add(s_Active); }
			return s_Active;
		}
		internal static void MoveToDontDestroy(GameObject root)
		{
			if (s_DontDestroy == null) s_DontDestroy = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1 };
			PlayerLoop.SetScene(root, s_DontDestroy);
		}
		internal static void Reset() { s_Loaded.Clear(); s_Active = s_Target = s_DontDestroy = null; sceneLoaded = null; }

		public static Scene GetActiveScene() => new Scene(CreationScene());
		public static bool SetActiveScene(Scene scene)
		{
			SceneData d = s_Loaded.Find(s => new Scene(s) == scene);
			if (d == null) return false;
			s_Active = d;
			return true;
		}
		public static void MoveGameObjectToScene(GameObject go, Scene scene)
		{
			SceneData d = s_Loaded.Find(s => new Scene(s) == scene);
			if (d != null && go.transform.parent == null) PlayerLoop.SetScene(go, d);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneBuildIndex, mode);
		/// <summary>
		/// A name missing from scenesInBuild still loads, as an empty scene with build index -1;
		/// Unity logs an error and loads nothing.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Load(sceneName, scenesInBuild.FindIndex(s => s.name == sceneName), mode);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => LoadSceneAsync(sceneName, parameters.loadSceneMode);
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
			=> Load(sceneBuildIndex >= 0 && sceneBuildIndex < scenesInBuild.Count ? scenesInBuild[sceneBuildIndex].name : "Scene" + sceneBuildIndex, sceneBuildIndex, mode);
		static AsyncOperation Load(string name, int index, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			op.m_Activate = o => LoadNow(name, index, mode);
			PlayerLoop.s_Operations.Add(op);
			return op;
		}

		/// <summary>Loads a scene at once: builds its root objects, wakes them, raises sceneLoaded.</summary>
		public static Scene LoadNow(string name, int index, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
				foreach (SceneData old in s_Loaded.ToArray()) Unload(old);
			SceneData d = new SceneData { name = name, buildIndex = index };
			s_Loaded.Add(d);
			if (mode == LoadSceneMode.Single || s_Active == null) { s_Active = d; Time.s_LevelLoad = Time.s_Time; }
			s_Target = d;
			try { if (index >= 0 && index < scenesInBuild.Count && scenesInBuild[index].name == name) scenesInBuild[index].build?.Invoke(); }
			catch (Exception e) { Debug.LogException(e); }
			finally { s_Target = null; }
			Scene scene = new Scene(d);
			PlayerLoop.ActivatePending();
			try { sceneLoaded?.Invoke(scene, mode); } catch (Exception e) { Debug.LogException(e); }
			return scene;
		}

		/// <summary>
		/// An unknown name gives an operation that does nothing; Unity returns null.
		/// </summary>
		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			SceneData d = s_Loaded.Find(s => s.name == sceneName);
			AsyncOperation op = new AsyncOperation();
			op.m_Activate = o => { if (d != null) Unload(d); };
			PlayerLoop.s_Operations.Add(op);
			return op;
		}
		static void Unload(SceneData d)
		{
			foreach (GameObject g in new Scene(d).GetRootGameObjects()) PlayerLoop.DestroyNow(g);
			d.loaded = false;
			s_Loaded.Remove(d);
			if (s_Active == d) s_Active = s_Loaded.Count > 0 ? s_Loaded[0] : null;
		}
	}
}
