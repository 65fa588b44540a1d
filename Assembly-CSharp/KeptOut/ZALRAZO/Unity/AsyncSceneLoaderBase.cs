/*
 * Coordinates the loading of additive scenes from one master loader, then hands off to
 * asynchronous initialization. The master registers itself as the static masterInstance in Awake.
 * After FinalizeLoadingScreens supplies the player, the LoadScenes coroutine waits for that player
 * and requests each listed scene additively. It then waits for every load to reach 0.9 progress,
 * activates the scenes, runs InitScene on each scene's own loader and raises OnAllScenesLoaded.
 * Meanwhile OnSceneLoaded finds the loader on each new scene's roots, caches it by scene and moves
 * its object into the active scene. The GetLinked lookups search one loader first and, on the
 * master, fall back to every cached loader.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using ZALRAZO.Unity.Interfaces;
using ZALRAZO.Utils;
using ZALRAZO.Unity.Validator;

namespace ZALRAZO.Unity
{
	/// <summary>
	/// Subclasses supply FinalizeSceneLoading and may override UpdateLoadingTexts to show progress.
	/// The same component type acts as the master in the first scene and as the per-scene handler
	/// found at the root of each additive scene.
	/// </summary>
	public abstract class AsyncSceneLoaderBase : MonoBehaviour
	{
        /// <summary>
        /// Read through sequentialLoading, which on a non-master returns the master's value instead
        /// of this one.
        /// </summary>
        [SerializeField]
        bool _sequentialLoading = true;
		/// <summary>
		/// Only a master registers itself in Awake and clears masterInstance in OnDestroy.
		/// OnSceneLoaded resets this flag to false on loaders that arrive in additive scenes.
		/// </summary>
		[SerializeField]
		protected bool isMaster = false;
		/// <summary>
		/// When this is empty on the master, Awake fills it with the active scene's name.
		/// </summary>
		[SerializeField, Required]
		string _sceneName = string.Empty;
        /// <summary>
        /// When true, LoadScenes starts unloading every listed scene by name once loading and
        /// activation are over.
        /// </summary>
        [SerializeField]
        bool _deleteAdditiveScenes = false;

        /// <summary>
        /// Scene names loaded additively in array order; null or empty entries are skipped
        /// everywhere the array is read.
        /// </summary>
        [SerializeField, Optional]
		string[] _scenes;

        /// <summary>
        /// Passed by reflection to a static RefreshScene method on the type named ftLightmaps; when
        /// this is null, RefreshBakeryLightmap does nothing.
        /// </summary>
        [Header("Should be an object of type \"ftLightmapsStorage\"")]
        [SerializeField, Optional]
        MonoBehaviour _bakeryLightmapsStorage;

		public EmptyObjectEvent getCanvasParent;

        /// <summary>
        /// Created empty in Start. Until then these are null, and the GetLinked lookups skip their
        /// search and return a null result.
        /// </summary>
        protected List<Object> _linkedComponents;
		protected List<object> _linkedCollections;

        public const string XR_CORE_LOADED = "xr_core_loaded";
        public const string XR_UI_COLLAB_LOADED = "xr_ui_collab_loaded";

        public static Vector3 defaultLoadingScreenPosition
        {
            get
            {
                // Each read builds (-500, -500, -500).
                return -Vector3.one * 500f;
            }
        }

        public static AsyncSceneLoaderBase masterInstance { get; private set; }
        public bool sequentialLoading
        {
            get
            {
                if (isMaster)
                    return _sequentialLoading;
                else
                    return masterInstance._sequentialLoading;
            }
        }
        public string sceneName { get { return _sceneName; } }
        /// <summary>
        /// Additive Scene and AsyncLoader attached to it
        /// </summary>
        public Dictionary<Scene, AsyncSceneLoaderBase> cachedScenes { get; private set; }
        public bool loadingStarted { get; private set; }
        /// <summary>
        /// Set to true only as the last step of LoadScenes, after FinalizeSceneLoading.
        /// </summary>
        public bool loadingDone { get; private set; }

        /// <summary>
        /// Invoked once after the scenes are loaded and then set to null, so its handlers never
        /// fire a second time. An exception from a handler is logged and loading goes on.
        /// </summary>
        public EmptyEvent OnAllScenesLoaded;

        public virtual IAsyncInitable mainPlayer { get; private set; }

        /// <summary>
        /// Non-master or disabled components do nothing here. The first master sets a low
        /// background loading priority and subscribes UpdateLoadingTexts to new-process
        /// notifications. A second master only logs an error and is not registered.
        /// </summary>
        protected virtual void Awake()
		{
			if (!isMaster || enabled == false)
				return;

			if (masterInstance == null)
			{
				if (string.IsNullOrEmpty(_sceneName))
					_sceneName = SceneManager.GetActiveScene().name;

				Application.backgroundLoadingPriority = ThreadPriority.Low;

				Debug.Log("Setup masterInstance");
				masterInstance = this;
				AsyncInitializerManager.instance.OnNewProcessStarted += UpdateLoadingTexts;
			}
			else
			{
				Debug.LogError("Multiple masters is not supported. This should not happen !");
			}
		}
		/// <summary>
		/// Clearing the static reference lets a later master register in its own Awake.
		/// </summary>
		protected virtual void OnDestroy()
		{
			if (isMaster)
				masterInstance = null;
		}
		/// <summary>
		/// The lookup lists are created here, after Awake. A subclass overriding Start must call
		/// this base, or the GetLinked lookups never search.
		/// </summary>
		protected virtual void Start()
		{
			_linkedComponents = new List<Object>();
			_linkedCollections = new List<object>();
		}

        protected abstract void FinalizeSceneLoading();

        /// <summary>
        /// The master skips the lightmap refresh, while per-scene loaders refresh their own scene.
        /// This runs from OnSceneLoaded in parallel mode, or after activation in sequential mode.
        /// </summary>
        protected virtual void InitScene(Scene scene)
        {
            if(!isMaster)
                RefreshBakeryLightmap(scene);
        }

        protected void RefreshBakeryLightmap(Scene scene)
        {
            if (_bakeryLightmapsStorage != null)
            {
                // The type is resolved by name at run time, so this code builds and runs without
                // it; a missing type or method only logs an error.
                var ft_lightmaps_type = TypeCache.GetType("ftLightmaps");
                if (ft_lightmaps_type != null)
                {
                    var ft_method = ft_lightmaps_type.GetMethod("RefreshScene", BindingFlags.NonPublic | BindingFlags.Static);
                    if (ft_method != null)
                    {
                        // Static call with a null target, passing the scene, the storage component
                        // and false.
                        ft_method.Invoke(null, new object[] { scene, _bakeryLightmapsStorage, false });
                    }
                    else
                    {
                        Debug.LogError("Unable to find the refresh scene method");
                    }
                }
                else
                {
                    Debug.LogError("Unable to find type \"ftLightmaps\"");
                }
            }
        }

        /// <summary>
        /// Stores the player whose asyncInitDone LoadScenes waits on, then starts the coroutine on
        /// this component, so destroying this object stops it.
        /// </summary>
        public void FinalizeLoadingScreens(IAsyncInitable xrPlayer)
        {
            mainPlayer = xrPlayer;

            UpdateLoadingTexts("Initialisation");

            StartCoroutine(LoadScenes());
        }
        /// <summary>
        /// Loads the additive scenes and waits for the async load to finish before setting it done and invoking OnAllScenesLoaded event
        /// </summary>
        protected IEnumerator LoadScenes()
        {
            UpdateLoadingTexts("Initialisation");

            yield return null;

            if (_scenes.Length > 0)
            {
                yield return null;
                // OnSceneLoaded is subscribed only when there are scenes to load, and the
                // unsubscribe near the end uses the same condition.
                SceneManager.sceneLoaded += OnSceneLoaded;
                yield return null;
            }

            // Forces the initialization keyed by this id before the wait on the player below.
            AsyncInitializerManager.instance.ForceInit("000_XR_PLAYER");

            // With no player, loading goes on without waiting.
            if (mainPlayer != null)
                yield return new WaitUntil(() => mainPlayer.asyncInitDone);

            List<AsyncOperation> asyncLoads = new List<AsyncOperation>(_scenes.Length);
            // Replaced on every run, then filled by OnSceneLoaded as each additive scene loads.
            cachedScenes = new Dictionary<Scene, AsyncSceneLoaderBase>(_scenes.Length);
            LoadSceneParameters loadParameters = new LoadSceneParameters(LoadSceneMode.Additive, LocalPhysicsMode.Physics3D);
            // Captured before any additive load so it can be made active again at the end.
            Scene activeScene = SceneManager.GetActiveScene();
            InitScene(activeScene);
            // Rebuilds light probe tetrahedra for the scenes present. It runs again as each
            // additive load completes, so probes from new scenes are included.
            LightProbes.Tetrahedralize();

            UpdateLoadingTexts("Chargement des scènes");

            for (int sceneIndex = 0; sceneIndex < _scenes.Length; sceneIndex++)
            {
                if (string.IsNullOrEmpty(_scenes[sceneIndex]))
                    continue;

                AsyncOperation asyncOperation = SceneManager.LoadSceneAsync(_scenes[sceneIndex], loadParameters);
                // A null operation is skipped and never added to asyncLoads, so asyncLoads can
                // hold fewer entries than there are non-empty names.
                if (asyncOperation == null)
                    continue;

                asyncLoads.Add(asyncOperation);
                asyncOperation.completed += (operation) => LightProbes.Tetrahedralize();

                if (_sequentialLoading)
                {
                    // In sequential mode the loop waits for the operation to finish before the next
                    // scene is requested, since a held activation would stall the following loads.
                    yield return asyncOperation;
                }
            }

            UpdateLoadingTexts("Finalisation du chargement des scènes");

            // Polls once per frame until every tracked operation reports progress of at least 0.9,
            // the level Unity holds at while activation is not yet allowed. loadIndex advances
            // once per non-empty name and is read only while below asyncLoads.Count. For example,
            // names ["A", "", "B"] map A to index 0 and B to index 1.
            bool allLoaded = false;
            while (!allLoaded)
            {
                allLoaded = true;
                int loadIndex = 0;
                for (int sceneIndex = 0; sceneIndex < _scenes.Length; sceneIndex++)
                {
                    if (!string.IsNullOrEmpty(_scenes[sceneIndex]))
                    {
                        if (loadIndex < asyncLoads.Count && asyncLoads[loadIndex] != null)
                            allLoaded &= asyncLoads[loadIndex].progress >= 0.9f;
                        loadIndex++;
                    }
                }
                yield return null;
            }

            // Activation and InitScene on the cached loaders happen here only in sequential mode.
            // In parallel mode, OnSceneLoaded already called InitScene as each scene arrived.
            if (_sequentialLoading)
            {
                AsyncInitializerManager.instance.locked = false;

                UpdateLoadingTexts("Activation des objets");

                // Each scene is activated in request order and must finish before the next one may
                // activate.
                for (int i = 0; i < asyncLoads.Count; i++)
                {
                    asyncLoads[i].allowSceneActivation = true;
                    yield return new WaitUntil(() => asyncLoads[i].isDone);
                }

                UpdateLoadingTexts("Activation des scènes");

                // Runs after every activation so each additive loader initializes its own scene,
                // including its lightmap refresh.
                foreach (KeyValuePair<Scene, AsyncSceneLoaderBase> item in cachedScenes)
                {
                    if (item.Value != null)
                        item.Value.InitScene(item.Key);
                }
            }

            // The unloads are started by name and not awaited.
            if (_deleteAdditiveScenes)
            {
                for (int sceneIndex = 0; sceneIndex < _scenes.Length; sceneIndex++)
                {
                    if (!string.IsNullOrEmpty(_scenes[sceneIndex]))
                        SceneManager.UnloadSceneAsync(_scenes[sceneIndex]);
                }
            }

            // Restores the scene that was active before the additive loads and drops the
            // sceneLoaded handler.
            if (_scenes.Length > 0)
            {
                SceneManager.sceneLoaded -= OnSceneLoaded;
                SceneManager.SetActiveScene(activeScene);
            }
            else
            {
                yield return null;
            }

            try
            {
                OnAllScenesLoaded?.Invoke();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            OnAllScenesLoaded = null;

            yield return null;

            // The initializer manager is unlocked in both modes once OnAllScenesLoaded has run.
            AsyncInitializerManager.instance.locked = false;

            yield return null;

            UpdateLoadingTexts("Chargement en cours");

            // Waits until the initializer manager reports nothing left to initialize before
            // finishing.
            yield return new WaitUntil(() => !AsyncInitializerManager.instance.needInit);

            UpdateLoadingTexts("Chargement terminé !");

            yield return null;

            FinalizeSceneLoading();

            yield return null;

            loadingDone = true;
            // Removes the handler that Awake added on the master.
            AsyncInitializerManager.instance.OnNewProcessStarted -= UpdateLoadingTexts;
        }

        /// <summary>
        /// Takes the first AsyncSceneLoaderBase found on the scene's root objects, in root order,
        /// and caches it against the scene. It clears a stray master flag and moves the loader's
        /// object into the active scene, so unloading the additive scene does not destroy it. In
        /// parallel mode the loader's InitScene runs right away.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            var main_scene = SceneManager.GetActiveScene();
            var roots = scene.GetRootGameObjects();
            AsyncSceneLoaderBase handler = null;
            for (int i = 0; i < roots.Length; i++)
            {
                if (handler == null)
                {
                    handler = roots[i].GetComponent<AsyncSceneLoaderBase>();
                }
            }

            // Add throws if the same Scene key arrives twice. Only scenes with a handler are cached.
            if (handler != null)
                cachedScenes.Add(scene, handler);

            if (handler != null)
            {
                if (handler.isMaster)
                {
                    Debug.LogWarning("A master scene have been loaded, disabling master flag to avoid conflicts...");
                    handler.isMaster = false;
                }
                SceneManager.MoveGameObjectToScene(handler.gameObject, main_scene);
                if (masterInstance.sequentialLoading == false)
                {
                    handler.InitScene(scene);
                }
            }
            else
            {
                Debug.LogError("Unable to find a SceneHandler, this should not happen !");
            }
        }

		/// <summary>
		/// Does nothing here. On the master it also receives the messages from
		/// AsyncInitializerManager.OnNewProcessStarted.
		/// </summary>
		public virtual void UpdateLoadingTexts(string newText) { }

        /// <summary>
        /// Returns the first cached loader whose runtime type equals T. With no match, the null
        /// result goes through Convert.ChangeType, which yields null for reference types.
        /// </summary>
        public T GetAsyncHandlerOfType<T>()
        {
            AsyncSceneLoaderBase asyncLoader = null;
            System.Type typeSearch = typeof(T);
            foreach (KeyValuePair<Scene, AsyncSceneLoaderBase> item in cachedScenes)
            {
                // Exact type match, so derived types do not match. cachedScenes holds no null
                // handler.
                if (typeSearch == item.Value.GetType())
                {
                    asyncLoader = item.Value;
                    break;
                }
            }

            return (T)System.Convert.ChangeType(asyncLoader, typeof(T));
        }
        /// <summary>
        /// Looks in this loader's _linkedComponents for an entry whose exact runtime type is T. If
        /// none matches and this is the master, it asks each cached loader in turn and returns the
        /// first hit. Non-master loaders do not recurse, so the search is at most two levels deep.
        /// </summary>
        public T GetLinkedComponentOfType<T>()
        {
            object result = null;

            if (_linkedComponents != null)
            {
                System.Type type = typeof(T);
                for (int i = 0; i < _linkedComponents.Count; i++)
                {
                    if (_linkedComponents[i] != null
                        && type == _linkedComponents[i].GetType())
                    {
                        result = _linkedComponents[i];
                        break;
                    }
                }

                if (result == null && isMaster && cachedScenes != null)
                {
                    foreach (KeyValuePair<Scene, AsyncSceneLoaderBase> item in cachedScenes)
                    {
                        result = item.Value.GetLinkedComponentOfType<T>();
                        if (result != null)
                        {
                            break;
                        }
                    }
                }
            }
            return (T)System.Convert.ChangeType(result, typeof(T));
        }
        /// <summary>
        /// Reads the non-public instance field named fieldName from this object's runtime type and
        /// returns it only when it is a UnityEngine.Object of exactly type T; the master then tries
        /// each cached loader. _linkedComponents is only checked for null here, not searched.
        /// </summary>
        public T GetLinkedComponentOfType<T>(string fieldName)
        {
            object result = null;

            if (_linkedComponents != null)
            {
                // FlattenHierarchy affects only static members, so a private field declared on a
                // base class is not found through the derived runtime type.
                FieldInfo searchField = GetType().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
                System.Type type = typeof(T);
                if (searchField != null)
                {
                    var fieldObject = searchField.GetValue(this) as UnityEngine.Object;
                    if (fieldObject != null && fieldObject.GetType() == type)
                        result = fieldObject;
                }
                if (result == null && isMaster && cachedScenes != null)
                {
                    foreach (KeyValuePair<Scene, AsyncSceneLoaderBase> item in cachedScenes)
                    {
                        result = item.Value.GetLinkedComponentOfType<T>(fieldName);
                        if (result != null)
                        {
                            break;
                        }
                    }
                }
            }
            return (T)System.Convert.ChangeType(result, typeof(T));
        }
		/// <summary>
		/// Same two-level search as GetLinkedComponentOfType&lt;T&gt;(), over _linkedCollections.
		/// </summary>
		public T GetLinkedCollectionOfType<T>()
		{
			object result = null;

			if (_linkedCollections != null)
			{
				System.Type type = typeof(T);
				for (int i = 0; i < _linkedCollections.Count; i++)
				{
					if (_linkedCollections[i] != null
						&& type == _linkedCollections[i].GetType())
					{
						result = _linkedCollections[i];
						break;
					}
				}

                if (result == null && isMaster && cachedScenes != null)
                {
                    foreach (KeyValuePair<Scene, AsyncSceneLoaderBase> item in cachedScenes)
                    {
                        result = item.Value.GetLinkedCollectionOfType<T>();
                        if (result != null)
                        {
                            break;
                        }
                    }
                }
			}

			return (T)System.Convert.ChangeType(result, typeof(T));
		}
        /// <summary>
        /// Works like the field-name component lookup, but the field value may be any object, not
        /// only a UnityEngine.Object, and its type must still equal T exactly.
        /// </summary>
        public T GetLinkedCollectionOfType<T>(string fieldName)
        {
            object result = null;

            if (_linkedCollections != null)
            {
                FieldInfo searchField = GetType().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
                System.Type type = typeof(T);

                if (searchField != null)
                {
                    var fieldObject = searchField.GetValue(this);
                    if (fieldObject != null && fieldObject.GetType() == type)
                        result = fieldObject;
                }

                if (result == null && isMaster && cachedScenes != null)
                {
                    foreach (KeyValuePair<Scene, AsyncSceneLoaderBase> item in cachedScenes)
                    {
                        result = item.Value.GetLinkedCollectionOfType<T>(fieldName);
                        if (result != null)
                        {
                            break;
                        }
                    }
                }
            }

            return (T)System.Convert.ChangeType(result, typeof(T));
        }
    }
}
