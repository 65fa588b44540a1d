/*
 * Loads a list of scenes additively under one master loader, which registers itself in Awake and
 * starts the LoadScenes coroutine when FinalizeLoadingScreens hands it the player. LoadScenes
 * subscribes OnSceneLoaded, waits for the player, then starts each load. It waits for each load to
 * reach 0.9 progress and, in sequential mode, activates the scenes and runs InitScene on each
 * cached loader. It then fires OnAllScenesLoaded, waits for pending async inits and calls the
 * subclass's FinalizeSceneLoading. OnSceneLoaded fills cachedScenes with the loader found in each
 * loaded scene, which the master's lookup methods search after their own links.
 */
using ZALRAZO.Core.Encryption;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZALRAZO.Core.Unity.AsyncInit
{
    /// <summary>
    /// Subclasses supply FinalizeSceneLoading and may override InitScene, UpdateLoadingTexts and
    /// UpdateLoadingScreenSize; the base versions of the last two do nothing.
    /// </summary>
    public abstract class AsyncSceneLoaderBase : CoreMonoBehaviour
    {
        #region Constants

        public const string XR_CORE_LOADED = "xr_core_loaded";
        public const string XR_UI_COLLAB_LOADED = "xr_ui_collab_loaded";

        #endregion

        #region Serialized fields

        /// <summary>
        /// Marks the loader that drives loading; OnSceneLoaded clears it on every loader found in a
        /// loaded scene, so the one in the starting scene keeps it.
        /// </summary>
        [SerializeField]
        protected bool isMaster = default;

        /// <summary>
        /// When set, every non-empty entry of _scenes is unloaded again by name after activation,
        /// before OnAllScenesLoaded fires.
        /// </summary>
        [SerializeField]
        private bool _deleteAdditiveScenes = default;

        /// <summary>
        /// Loaded additively in array order, with empty entries skipped; LoadScenes replaces this
        /// list with the saved order whenever one exists in PlayerPrefs.
        /// </summary>
        [SerializeField]
        [Tooltip("Scenes to load")]
        private string[] _scenes = default;

        /// <summary>
        /// Passed to the refresh call made by RefreshBakeryLightmap; when left null that refresh is
        /// skipped.
        /// </summary>
        [Header("Other settings")]
        [SerializeField]
        [Tooltip("Should be an object of type \"ftLightmapsStorage\"")]
        private MonoBehaviour _bakeryLightmapsStorage = default;

        /// <summary>
        /// When true each load is awaited before the next starts, and activation plus InitScene run
        /// inside LoadScenes; when false OnSceneLoaded calls InitScene as each scene arrives.
        /// </summary>
        [SerializeField]
        private bool _sequentialLoading = true;

        /// <summary>
        /// Filled by the master's Awake with the active scene's name when left empty.
        /// </summary>
        [SerializeField]
        private string _sceneName = string.Empty;

        #endregion

        #region Private fields
        /// <summary>
        /// Evaluates to (-500, -500, -500).
        /// </summary>
        public static Vector3 defaultLoadingScreenPosition => -Vector3.one * 500f;

        /// <summary>
        /// Created in Start and searched by GetLinkedComponentOfType; before Start the lookups find
        /// nothing.
        /// </summary>
        protected List<UnityEngine.Object> _linkedComponents;
        /// <summary>
        /// Holds plain objects searched by GetLinkedCollectionOfType; also created in Start.
        /// </summary>
        protected List<object> _linkedCollections;

        #endregion

        #region Events

        /// <summary>
        /// Queried by GetCanvasParentMethod, whose result is kept only when it is a Transform.
        /// </summary>
        public event EmptyObjectEvent GetCanvasParent;
        /// <summary>
        /// Raised once near the end of LoadScenes, after which the handler list is set to null.
        /// </summary>
        public event EmptyEvent OnAllScenesLoaded;

        #endregion

        #region Properties

        /// <summary>
        /// Set by the first enabled master's Awake; OnDestroy of any loader flagged master sets it
        /// back to null.
        /// </summary>
        public static AsyncSceneLoaderBase masterInstance
        {
            get;
            private set;
        }

        /// <summary>
        /// A non-master reads the master's setting, so masterInstance must already be set when a
        /// non-master reads this.
        /// </summary>
        public bool sequentialLoading => isMaster ? _sequentialLoading : masterInstance._sequentialLoading;

        public string sceneName => _sceneName;

        public string[] scenes => _scenes;

        /// <summary>
        /// Maps each additively loaded scene to the loader on its root objects; created by
        /// LoadScenes, so it is null before loading and OnSceneLoaded skips caching until then.
        /// </summary>
        public Dictionary<Scene, AsyncSceneLoaderBase> cachedScenes
        {
            get;
            private set;
        }

        public bool loadingStarted
        {
            get;
            private set;
        }

        /// <summary>
        /// Set true as the very last step of LoadScenes.
        /// </summary>
        public bool loadingDone
        {
            get;
            private set;
        }

        /// <summary>
        /// Set by FinalizeLoadingScreens; LoadScenes waits for its asyncInitDone before requesting
        /// any scene.
        /// </summary>
        public virtual IAsyncInitable mainPlayer
        {
            get;
            private set;
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// Origin of the elapsed seconds printed by UpdateMasterLoadingTexts when no master is
        /// present.
        /// </summary>
        public static DateTime loadStartTime { get; set; }

        #endregion

        #region CoreMonoBehaviour inherited methods

        /// <summary>
        /// A second enabled master only logs an error and leaves the first registered. The low
        /// background priority gives async loads less main-thread time per frame.
        /// </summary>
        protected virtual void Awake()
        {
            if (isMaster && enabled)
            {
                if (masterInstance == null)
                {
                    if (string.IsNullOrEmpty(_sceneName))
                    {
                        _sceneName = SceneManager.GetActiveScene().name;
                    }

                    Application.backgroundLoadingPriority = ThreadPriority.Low;

                    Debug.Log("Setup masterInstance");
                    masterInstance = this;
                }
                else
                {
                    Debug.LogError("Multiple masters is not supported. This should not happen !");
                }
            }
        }

        protected virtual void OnDestroy()
        {
            if (isMaster)
            {
                masterInstance = null;
            }
        }

        /// <summary>
        /// Lists are created here rather than in Awake, so linked lookups return default until
        /// Start has run.
        /// </summary>
        protected virtual void Start()
        {
            _linkedComponents = new List<UnityEngine.Object>();
            _linkedCollections = new List<object>();
        }

        #endregion

        #region Public inherited methods

        /// <summary>
        /// The master skips the lightmap refresh for its own scene, while loaders of additive
        /// scenes refresh theirs. Called from LoadScenes, or from OnSceneLoaded when loading is not
        /// sequential.
        /// </summary>
        protected virtual void InitScene(Scene scene)
        {
            if (!isMaster)
            {
                RefreshBakeryLightmap(scene);
            }
        }
        /// <summary>
        /// Joins names with commas and no trailing one: {"A","B","C"} stores "A,B,C". An empty
        /// array stores an empty string, which reloads as one empty entry that the load loop skips.
        /// </summary>
        public void SaveSceneLoadingOrder(string[] scenes)
        {
            string line = string.Empty;
            for (int i = 0; i < scenes.Length; i++)
            {
                line = i == scenes.Length - 1 ? $"{line}{scenes[i]}" : $"{line}{scenes[i]},";
            }
            PlayerPrefs.SetString("CUSTOM_LOAD", line);
        }

        /// <summary>
        /// Runs at the start of every LoadScenes; once the key exists it takes precedence over the
        /// serialized list.
        /// </summary>
        void LoadCustomSceneOrder()
        {
            if(PlayerPrefs.HasKey("CUSTOM_LOAD"))
            {
                string scenesLine = PlayerPrefs.GetString("CUSTOM_LOAD");
                _scenes = scenesLine.Split(',');
            }
        }

        /// <summary>
        /// Finds the lightmap type by name through TypeCache and invokes its public static
        /// RefreshScene with the scene, the storage object and false. A missing type or method is
        /// logged, not thrown, and exceptions from the call come back wrapped by reflection.
        /// </summary>
        protected void RefreshBakeryLightmap(Scene scene)
        {
            if (_bakeryLightmapsStorage != null)
            {
                Type type = TypeCache.GetType("ftLightmaps");
                if (type != null)
                {
                    System.Reflection.MethodInfo method = type.GetMethod("RefreshScene",
                                                         System.Reflection.BindingFlags.Public |
                                                         System.Reflection.BindingFlags.Static);
                    if (method != null)
                    {
                        _ = method.Invoke(null, new object[] { scene, _bakeryLightmapsStorage, false });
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
        /// Returns null when nothing is subscribed or the result is not a Transform; with several
        /// handlers only the last one's return value counts.
        /// </summary>
        protected Transform GetCanvasParentMethod()
        {
            return GetCanvasParent?.Invoke() as Transform;
        }

        /// <summary>
        /// The coroutine runs on this object, so it stops if this GameObject is deactivated or
        /// destroyed.
        /// </summary>
        public void FinalizeLoadingScreens(IAsyncInitable xrPlayer)
        {
            mainPlayer = xrPlayer;
            UpdateMasterLoadingTexts("Initialisation");
            StartCoroutine(LoadScenes());
        }

        protected IEnumerator LoadScenes()
        {
            UpdateMasterLoadingTexts("Initialisation");
            yield return null;
            LoadCustomSceneOrder();
            // Setup async loading
            if (_scenes.Length > 0)
            {
                yield return null;
                // Subscribed before any load is requested so each scene's loader reaches
                // OnSceneLoaded; skipped when there is nothing to load.
                SceneManager.sceneLoaded += OnSceneLoaded;
                yield return null;
            }
            // Block objects updating
            AsyncInitializerManager.instance.ForceInit(CoreAsyncInitFamiliesData.INIT_LOADING);
            // Loads are held back until the player has finished its own async init.
            if (mainPlayer != null)
            {
                yield return new WaitUntil(() => { return mainPlayer.asyncInitDone; });
            }
            // Prepare needed variables
            List<AsyncOperation> asyncLoads = new List<AsyncOperation>(_scenes.Length);
            // Created only now, so a scene loaded during the earlier yields is not cached.
            cachedScenes = new Dictionary<Scene, AsyncSceneLoaderBase>(_scenes.Length);
            // Each added scene gets its own 3D physics scene instead of sharing the main one.
            LoadSceneParameters loadSceneParameters = new LoadSceneParameters(LoadSceneMode.Additive,
                                                                              LocalPhysicsMode.Physics3D);
            // Captured before any load so the same scene can be made active again at the end.
            Scene mainScene = SceneManager.GetActiveScene();
            // With isMaster set, the base InitScene does nothing here; only overrides act on the
            // main scene.
            InitScene(mainScene);
            // Load scenes
                LightProbes.Tetrahedralize();

                UpdateMasterLoadingTexts("Chargement des scènes");

                // Empty names are skipped, so asyncLoads may hold fewer entries than _scenes:
                // {"A","","B"} yields two operations.
                for (int i = 0; i < _scenes.Length; i++)
                {
                    AsyncOperation asyncOperation;
                    if (!string.IsNullOrEmpty(_scenes[i]))
                    {
                    asyncOperation = SceneManager.LoadSceneAsync(_scenes[i], loadSceneParameters);
                    if (asyncOperation != null)
                    {
                        asyncLoads.Add(asyncOperation);
                        // Each finished load re-tetrahedralizes the light probes so the new
                        // scene's probes join the combined set.
                        asyncOperation.completed += (AsyncOperation asyncCallback) =>
                        {
                            LightProbes.Tetrahedralize();
                        };
                    
                        if (_sequentialLoading)
                            {
                                // Waits for the load to finish before the next one is requested;
                                // a held activation would stall the following loads.
                                yield return asyncOperation;
                            }
                        }
                    }
                }
                UpdateMasterLoadingTexts("Finalisation du chargement des scènes");
                // Wait until all displayed data from all scenes have been loaded
                bool ready = false;
                int sceneIndex;
                // Polls once per frame until every started load reports at least 0.9, where Unity
                // holds a load whose activation is pending. sceneIndex counts only non-empty names
                // so it lines up with asyncLoads, and the Count check stops it at the end of the
                // list.
                while (!ready)
                {
                    ready = true;
                    sceneIndex = 0;
                    for (int i = 0; i < _scenes.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(_scenes[i]))
                        {
                            if (sceneIndex < asyncLoads.Count && asyncLoads[sceneIndex] != null)
                            {
                                ready &= asyncLoads[sceneIndex].progress >= 0.9f;
                            }
                            sceneIndex++;
                        }
                    }
                    yield return null;
                }
                // Activate scene objects
                if (_sequentialLoading)
                {
                    AsyncInitializerManager.instance.locked = false;

                    UpdateMasterLoadingTexts("Activation des objets");

                    // Activation is allowed one scene at a time, and each is awaited before the
                    // next; loads already done pass at once.
                    for (int i = 0; i < asyncLoads.Count; i++)
                    {
                        asyncLoads[i].allowSceneActivation = true;
                        yield return new WaitUntil(() => { return asyncLoads[i].isDone; });
                    }
                    // ...then finish the initialisation
                    UpdateMasterLoadingTexts("Activation des scènes");

                    // Runs after every activation, so each InitScene sees its scene's objects
                    // active; loaders reported destroyed are skipped.
                    foreach (KeyValuePair<UnityEngine.SceneManagement.Scene, AsyncSceneLoaderBase> scene in cachedScenes)
                    {
                        if (!scene.Value.IsDestroyed())
                        {
                            scene.Value.InitScene(scene.Key);
                        }
                    }
                }
                // Unload additive scenes
                if (_deleteAdditiveScenes)
                {
                    // These unloads are not awaited before the events below fire.
                    for (int i = 0; i < _scenes.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(_scenes[i]))
                        {
                            SceneManager.UnloadSceneAsync(_scenes[i]);
                        }
                    }
                }
                // Release events for loaded scenes
                if (_scenes.Length > 0)
                {
                    // Unsubscribed so later scene loads no longer reach OnSceneLoaded, then the
                    // scene captured at the start is made active again.
                    SceneManager.sceneLoaded -= OnSceneLoaded;
                    SceneManager.SetActiveScene(mainScene);
                }
                else
                {
                    yield return null;
                }
                // A throwing handler is logged so the coroutine still reaches FinalizeSceneLoading
                // and loadingDone, but handlers after it in the list are not called.
                try
                {
                    OnAllScenesLoaded?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                // Cleared so the handlers run at most once.
                OnAllScenesLoaded = null;
                yield return null;

                // Finally switch scripts to Initialize on Awake mode
                AsyncInitializerManager.instance.locked = false;

                yield return null;

                // Wait for objects to finish their async initiation
                UpdateMasterLoadingTexts("Chargement en cours");
                // Waits until the manager reports that no object is left to initialise.
                yield return new WaitUntil(() => { return !AsyncInitializerManager.instance.needInit; });
                UpdateMasterLoadingTexts("Chargement terminé !");

                yield return null;
                // Subclass hook, called after every wait and just before loadingDone is set.
                FinalizeSceneLoading();
                yield return null;

            // Initialisation finalized
            loadingDone = true;
        }

        protected abstract void FinalizeSceneLoading();

        /// <summary>
        /// Takes the first root object in the loaded scene that carries a loader, caches it against
        /// the scene and clears its master flag so one master remains. It then moves that object
        /// into the current active scene. In parallel mode it initialises the scene at once, since
        /// LoadScenes will not.
        /// </summary>
        protected void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Scene mainScene = SceneManager.GetActiveScene();
            GameObject[] rootGameObjects = scene.GetRootGameObjects();
            AsyncSceneLoaderBase sceneHandler = null;
            for (int i = 0; sceneHandler == null && i < rootGameObjects.Length; i++)
            {
                if (rootGameObjects[i].TryGetComponent(out sceneHandler))
                {
                    // Nothing
                }
            }
            // Only a scene with a loader is cached, so the lookups below meet no null value.
            if (sceneHandler != null)
            {
                cachedScenes?.Add(scene, sceneHandler);
                if (sceneHandler.isMaster)
                {
                    Debug.LogWarning("A master scene have been loaded, disabling master flag to avoid conflicts...");
                    sceneHandler.isMaster = false;
                }
                // Moving the loader out of its own scene keeps it alive when _deleteAdditiveScenes
                // later unloads that scene.
                SceneManager.MoveGameObjectToScene(sceneHandler.gameObject, mainScene);
                if (masterInstance != null && !masterInstance.sequentialLoading)
                {
                    sceneHandler.InitScene(scene);
                }
            }
            else
            {
                // Such a scene is neither cached nor passed to InitScene.
                Debug.LogError("Unable to find a SceneHandler, this should not happen !");
            }
        }

        #endregion

        /// <summary>
        /// Forwards to the master's UpdateLoadingTexts. When IsDestroyed reports no master, the
        /// text is logged only in the editor outside play mode and dropped otherwise.
        /// </summary>
        public static void UpdateMasterLoadingTexts(string newText)
        {
            // If we're on the server (so the builded game) we should have an accessible loadingScreen
            if (!masterInstance.IsDestroyed())
            {
                masterInstance.UpdateLoadingTexts(newText);
            }
            else
            {
                if (Application.isEditor && !Application.isPlaying)
                {
                    // With loadStartTime 2.5 seconds back, this prints "[LOADING]: text (t+2.5s)".
                    Debug.LogFormat("[LOADING]: {0} (t+{1}s)", newText, (DateTime.Now - loadStartTime).TotalSeconds);
                }
            }
        }

        public virtual void UpdateLoadingTexts(string newText)
        {
            // Do nothing by default
        }

        public virtual void UpdateLoadingScreenSize()
        {
            // Do nothing by default
        }

        #region Public methods

        /// <summary>
        /// Returns the first cached loader whose runtime type is exactly T; a subclass of T does
        /// not match. ChangeType returns the object unchanged since its type already equals T, and
        /// a miss gives null for a reference T. cachedScenes must have been created by LoadScenes
        /// first.
        /// </summary>
        public T GetAsyncHandlerOfType<T>()
        {
            AsyncSceneLoaderBase sceneHandler = null;
            Type requestedType = typeof(T);
            foreach (KeyValuePair<Scene, AsyncSceneLoaderBase> cachedScene in cachedScenes)
            {
                if (requestedType == cachedScene.Value.GetType())
                {
                    sceneHandler = cachedScene.Value;
                    break;
                }
            }

            return (T)Convert.ChangeType(sceneHandler, typeof(T));
        }

        /// <summary>
        /// Searches this loader's list for an exact type match first; only the master then asks
        /// each cached loader, whose own searches stay local because OnSceneLoaded cleared their
        /// isMaster. A miss returns null for a reference T.
        /// </summary>
        public T GetLinkedComponentOfType<T>()
        {
            object returnedComponent = null;
            if (_linkedComponents != null)
            {
                Type requestedType = typeof(T);
                for (int i = 0; i < _linkedComponents.Count; i++)
                {
                    if (_linkedComponents[i] != null && requestedType == _linkedComponents[i].GetType())
                    {
                        returnedComponent = _linkedComponents[i];
                        break;
                    }
                }
                if (returnedComponent == null && isMaster && cachedScenes != null)
                {
                    foreach (KeyValuePair<Scene, AsyncSceneLoaderBase> cachedScene in cachedScenes)
                    {
                        returnedComponent = cachedScene.Value.GetLinkedComponentOfType<T>();
                        if (returnedComponent != null)
                        {
                            break;
                        }
                    }
                }
            }

            return (T)Convert.ChangeType(returnedComponent, typeof(T));
        }

        /// <summary>
        /// Reads the named instance field of this loader's runtime type and keeps its value only
        /// when its type is exactly T; the list itself is only checked for null, not searched.
        /// Private fields declared on a base class are not found by this lookup.
        /// </summary>
        public T GetLinkedComponentOfType<T>(string fieldName)
        {
            object returnedComponent = null;
            if (_linkedComponents != null)
            {
                System.Reflection.FieldInfo field = GetType().GetField(fieldName,
                                                                       System.Reflection.BindingFlags.Instance |
                                                                       System.Reflection.BindingFlags.NonPublic |
                                                                       System.Reflection.BindingFlags.Public);
                Type requestedType = typeof(T);

                if (field != null)
                {
                    // A field holding something other than a UnityEngine.Object becomes null here
                    // and so never matches.
                    UnityEngine.Object fieldValue = field.GetValue(this) as UnityEngine.Object;
                    if (fieldValue != null && fieldValue.GetType() == requestedType)
                    {
                        returnedComponent = fieldValue;
                    }
                }

                if (returnedComponent == null && isMaster && cachedScenes != null)
                {
                    foreach (KeyValuePair<Scene, AsyncSceneLoaderBase> cachedScene in cachedScenes)
                    {
                        returnedComponent = cachedScene.Value.GetLinkedComponentOfType<T>(fieldName);
                        if (returnedComponent != null)
                        {
                            break;
                        }
                    }
                }
            }

            return (T)Convert.ChangeType(returnedComponent, typeof(T));
        }

        /// <summary>
        /// Same search as GetLinkedComponentOfType over the collections list: exact runtime type,
        /// own list first, then the master's cached loaders.
        /// </summary>
        public T GetLinkedCollectionOfType<T>()
        {
            object returnedCollection = null;
            if (_linkedCollections != null)
            {
                Type requestedType = typeof(T);
                for (int i = 0; i < _linkedCollections.Count; i++)
                {
                    if (_linkedCollections[i] != null && requestedType == _linkedCollections[i].GetType())
                    {
                        returnedCollection = _linkedCollections[i];
                        break;
                    }
                }
                if (returnedCollection == null && isMaster && cachedScenes != null)
                {
                    foreach (KeyValuePair<Scene, AsyncSceneLoaderBase> cachedScene in cachedScenes)
                    {
                        returnedCollection = cachedScene.Value.GetLinkedCollectionOfType<T>();
                        if (returnedCollection != null)
                        {
                            break;
                        }
                    }
                }
            }

            return (T)Convert.ChangeType(returnedCollection, typeof(T));
        }

        /// <summary>
        /// Like the field overload for components, but any object value can match, not only a
        /// UnityEngine.Object; the null check on _linkedCollections only gates the search.
        /// </summary>
        public T GetLinkedCollectionOfType<T>(string fieldName)
        {
            object returnedCollection = null;
            if (_linkedCollections != null)
            {
                System.Reflection.FieldInfo field = GetType().GetField(fieldName,
                                                                       System.Reflection.BindingFlags.Instance |
                                                                       System.Reflection.BindingFlags.NonPublic |
                                                                       System.Reflection.BindingFlags.Public);
                Type requestedType = typeof(T);

                if (field != null)
                {
                    object fieldValue = field.GetValue(this);
                    if (fieldValue != null && fieldValue.GetType() == requestedType)
                    {
                        returnedCollection = fieldValue;
                    }
                }

                if (returnedCollection == null && isMaster && cachedScenes != null)
                {
                    foreach (KeyValuePair<Scene, AsyncSceneLoaderBase> cachedScene in cachedScenes)
                    {
                        returnedCollection = cachedScene.Value.GetLinkedCollectionOfType<T>(fieldName);
                        if (returnedCollection != null)
                        {
                            break;
                        }
                    }
                }
            }

            return (T)Convert.ChangeType(returnedCollection, typeof(T));
        }

        #endregion
    }
}
