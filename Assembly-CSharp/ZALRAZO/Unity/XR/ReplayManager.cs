/*
 * Runs a per-frame update loop over registered objects, level by level, and keeps an index from
 * replay id to component. Objects register under a replay id. ReplayBehaviour components go only
 * into that index and the unreplayable list, while every other replayable goes into the list for
 * its ordering level and, each frame while its GameObject is active in the hierarchy, receives
 * ReplayPreUpdate, ReplayUpdate and ReplayPostUpdate. Removals are queued and applied at the start
 * of the next frame, and destroyed entries are swept after any phase in which a call threw. One
 * instance survives scene loads, clears its registrations when the master scene loads, answers
 * save and load requests from NotifyManager, and counts frames in a tick.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ZALRAZO.Unity.XR.SaveSystem;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Log;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using ILogger = ZALRAZO.Core.Utils.Log.ILogger;
using Object = UnityEngine.Object;

namespace ZALRAZO.Unity.XR
{
    public class ReplayManager : CoreMonoBehaviour
    {
        /// <summary>
        /// OnPreUpdate fires before any replayable phase, and OnPostUpdate fires after the tick has
        /// been incremented. An exception in a handler is logged and does not stop the rest of the
        /// frame.
        /// </summary>
        public event EmptyEvent OnPreUpdate;
        public event EmptyEvent OnPostUpdate;
        private event EmptyEvent OnLocalUpdate;

        public const string IGNORE_ID_TAG = "@";

        /// <summary>
        /// Keyed by replay id. It holds ReplayBehaviour registrations, which never receive update
        /// calls but are passed to the save system together with the level lists.
        /// </summary>
        private readonly SortedList<string, IReplayable> _unreplayables = new SortedList<string, IReplayable>();
        /// <summary>
        /// Filled with one list per level in RegisterInstance. Register and IsRegistered index it
        /// directly by a replayable's orderingLevel, so only the levels added there can be used.
        /// </summary>
        private readonly Dictionary<OrderingLevel, List<IReplayable>> _replayables = new Dictionary<OrderingLevel, List<IReplayable>>(5);
        /// <summary>
        /// Removal is deferred to the start of the next InternalUpdate, so the level lists are
        /// never changed from Unregister while a phase is iterating them.
        /// </summary>
        private readonly List<IReplayable> _replayablesToRemove = new List<IReplayable>();
        /// <summary>
        /// Set when the Unordered list gains or loses members, and cleared only once that list has
        /// actually been sorted.
        /// </summary>
        private bool _replayablesIsDirty = false;
        /// <summary>
        /// Holds every registration of both kinds. Its Add rejects a second object under an
        /// existing id, which is how a duplicate id makes Register fail.
        /// </summary>
        private readonly SortedList<string, Component> _objects = new SortedList<string, Component>(500);

        /// <summary>
        /// While this is true the Unordered list stays unsorted and the dirty flag stays set, so
        /// the sort runs on the first frame after it turns false.
        /// </summary>
        public bool waitingForInitialization = false;
        [NonSerialized]
        private static ReplayManager _instance = null;

        /// <summary>
        /// A linear search across all level lists that returns the first match. It does not look in
        /// _unreplayables.
        /// </summary>
        private IReplayable GetIReplayableFromID(string replayId)
        {
            IReplayable rep = null;

            foreach (KeyValuePair<OrderingLevel, List<IReplayable>> pair in _replayables)
            {
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    if (pair.Value[i].replayId == replayId)
                    {
                        rep = pair.Value[i];
                        break;
                    }
                }

                if (rep != null)
                {
                    break;
                }
            }

            return rep;
        }

        private long _tick = 0;
        /// <summary>
        /// Without a live instance this reads -1. Replayables see the value reached before the
        /// current frame's increment, so during the first frame after Init every phase sees 0.
        /// </summary>
        static public long currentTick
        {
            get
            {
                if(!_instance)
                {
                    return -1;
                }
                return _instance._tick;
            }
        }

        /// <summary>
        /// This method never assigns _instance itself. Unity runs Awake as the component is added
        /// to the new active GameObject, and Awake calls RegisterInstance.
        /// </summary>
        public static ReplayManager GetOrCreateInstance()
        {
            // While quitting game ignore instance
            if (_instance == null || _instance.IsDestroyed())
            {
                ReplayManager rm = FindObjectOfType<ReplayManager>();

                if (rm == null)
                {
                    // Create a new instance directly (do not use Awake because of test application ZALRAZO.Unity.XR.csproj.All.Tests)
                    rm = new GameObject("ReplayManager", typeof(ReplayManager)).GetComponent<ReplayManager>();
                    return rm;
                }

                return rm;
            }

            return _instance;
        }

        /// <summary>
        /// Uses Unity's overloaded comparison, so a destroyed instance counts as not instantiated.
        /// Unlike instance, it never creates a manager.
        /// </summary>
        static public bool isInstantiated => _instance != null;

        static public ReplayManager instance => GetOrCreateInstance();

        /// <summary>
        /// Log prefix of the older ReplayManager's API: the current tick, or R[-] without a manager.
        /// </summary>
        public static string prefix => _instance ? $"R[{_instance._tick}]" : "R[-]";

        /// <summary>
        /// Returns null when the id is empty or unknown.
        /// </summary>
        public GameObject GetReplayObject(string id) => GetReplayComponent(id)?.gameObject;

        public static string GenerateReplayId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Must run only once per component, because adding a level that is already present would
        /// throw. Awake calls it only when no live instance exists.
        /// </summary>
        private static void RegisterInstance(ReplayManager component)
        {
            _instance = component;
            
            _instance._replayables.Add(OrderingLevel.Ordered, new List<IReplayable>(100));
            _instance._replayables.Add(OrderingLevel.Unordered, new List<IReplayable>(100));
            _instance._replayables.Add(OrderingLevel.Initialise, new List<IReplayable>(100));
            _instance._replayables.Add(OrderingLevel.Setup, new List<IReplayable>(100));
            // Inputs run before the objects and users that read them; AFTER runs once these have moved.
            _instance._replayables.Add(OrderingLevel.BEFORE_NORMAL, new List<IReplayable>(100));
            _instance._replayables.Add(OrderingLevel.NORMAL, new List<IReplayable>(100));
            _instance._replayables.Add(OrderingLevel.Low, new List<IReplayable>(100));
            _instance._replayables.Add(OrderingLevel.AFTER, new List<IReplayable>(100));
            _instance._replayables.Add(OrderingLevel.Terminate, new List<IReplayable>(100));

            // Subscribing here lets the manager react to every later scene load, since it is
            // itself kept alive across loads.
            SceneManager.sceneLoaded += _instance.OnSceneLoaded;
            DontDestroyOnLoad(component.gameObject);
            
            // The check keeps repeated registrations from appending the suffix twice.
            if (!_instance.gameObject.name.Contains("instance"))
            {
                _instance.gameObject.name += ".instance";
            }
        }

        private void Awake()
        {
            // While quitting game ignore instance
            if (_instance == null || _instance.IsDestroyed())
            {
                RegisterInstance(this);

                // Only the registered instance subscribes; OnDestroy removes the same handler.
                NotifyManager.instance.OnMessageWithResult += OnMessageWithResult;
            }
            else if (_instance != this)
            {
                // A duplicate is disabled first so none of its Update calls run. DestroyImmediate
                // then removes its whole GameObject, including any other components on it.
                enabled = false;
                DestroyImmediate(gameObject);
            }
        }

        /// <summary>
        /// Answers save with a one-element array holding the result of SaveCurrentScene. Answers
        /// load with a loader in the Waiting state. Returns null for every other message.
        /// </summary>
        private object[] OnMessageWithResult(MonoBehaviour sender, string message, params object[] parameters)
        {
            if (message == Message.SAVE_SYSTEM_SAVE)
            {
                return new [] { ReplayManagerSaveSystem.SaveCurrentScene(_replayables, _unreplayables) };
            }
            
            if (message == Message.SAVE_SYSTEM_LOAD)
            {
                SaveSystemLoader loader = new SaveSystemLoader
                {
                    ID = "02_replayManagerSaveFile",
                    formattedID = "Chargement des données génériques",
                    state = SaveSystemLoader.State.Waiting,
                };

                // Loading starts only when the loader's StartEvent fires, not when the message is
                // answered, and parameters[0] is read at that time, so a load message needs at
                // least one parameter.
                loader.StartEvent += () =>
                {
                    StartCoroutine(ReplayManagerSaveSystem.Load(loader, parameters[0].ToString(), _replayables, _unreplayables));
                };
                
                return new [] {loader};
            }

            return null;
        }

        private void OnDestroy()
        {
            // Only the registered instance detaches and clears the static, so destroying a
            // duplicate leaves the live manager in place.
            if (_instance == this)
            {
                if (NotifyManager.isInstantiated)
                {
                    NotifyManager.instance.OnMessageWithResult -= OnMessageWithResult;
                }
                _instance = null;
            }
        }

        /// <summary>
        /// Order within a frame: pre-update handlers, the three replayable phases, the tick
        /// increment, then post-update and local handlers. Each handler group has its own try, so
        /// one failure cannot skip the tick or the other groups.
        /// </summary>
        private void Update()
        {
            try
            {
                OnPreUpdate?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            InternalUpdate();
            ++_tick;

            try
            {
                OnPostUpdate?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            try
            {
                OnLocalUpdate?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void InternalUpdate()
        {
            bool foundDestroyed = false;
            // Unregister all objects that would ask for it
            if (_replayablesToRemove.Count > 0)
            {
                foreach (IReplayable rep in _replayablesToRemove)
                {
                    // A destroyed object is not searched for here; the sweep below removes it
                    // together with any other destroyed entries.
                    if(rep.IsDestroyed())
                    {
                        foundDestroyed = true;
                        continue;
                    }

                    foreach (KeyValuePair<OrderingLevel, List<IReplayable>> pair in _replayables)
                        
                    {
                        if (pair.Value.Contains(rep))
                        {
                            pair.Value.Remove(rep);
                            // An object sits in only one level list, so the search stops at the
                            // first list that held it.
                            break;
                        }
                    }
                }

                _replayablesToRemove.Clear();
                _replayablesIsDirty = true;

                if (foundDestroyed)
                {
                    RemoveNullOccurences();
                    foundDestroyed = false;
                }
            }

            if (_replayablesIsDirty)
            {
                if (!waitingForInitialization)
                {
                    // string.CompareTo compares with the current culture. The sort puts Unordered
                    // replayables in replay-id order no matter in which order they registered.
                    _replayables[OrderingLevel.Unordered].Sort((IReplayable x, IReplayable y) => { return x.replayId.CompareTo(y.replayId); });
                    _replayablesIsDirty = false;
                }
            }

            //
            // With ordering
            //
            foreach (KeyValuePair<OrderingLevel, List<IReplayable>> pair in _replayables)
                
            {

                // The count is captured when the loop starts, so entries appended during a phase
                // are first visited on the next frame.
                for (int count = pair.Value.Count, i = 0; i < count; ++i)
                {
                    try
                    {
                        // Objects on inactive GameObjects are skipped but stay registered, and
                        // they resume once they are active again.
                        if (((IGameObject)pair.Value[i]).gameObject.activeInHierarchy)
                        {
                            pair.Value[i].ReplayPreUpdate();
                        }
                    }
                    catch (Exception e)
                    {
                        // A throwing call marks the frame for a sweep only if the object turns out
                        // to be destroyed; other exceptions are just logged.
                        foundDestroyed |= pair.Value[i].IsDestroyed();
                        Debug.LogException(e);
                    }
                }
            }
            
            //
            // After replayablesPreUpdate possibly some objects are no longer valid
            //
            if (foundDestroyed)
            {
                RemoveNullOccurences();
                foundDestroyed = false;
            }

            //
            // With ordering
            //
            foreach (KeyValuePair<OrderingLevel, List<IReplayable>> pair in _replayables)
                
            {
                for (int count = pair.Value.Count, i = 0; i < count; ++i)
                {
                    IReplayable rep = pair.Value[i];

                    if (((IGameObject)rep).gameObject.activeInHierarchy)
                    {
                        try
                        {
                            rep.ReplayUpdate();
                        }
                        catch (Exception e)
                        {
                            foundDestroyed |= pair.Value[i].IsDestroyed();
                            Debug.LogException(e);
                        }
                    }
                }
            }

            //
            // After replayablesUpdate possibly some objects are no longer valid
            //
            if (foundDestroyed)
            {
                RemoveNullOccurences();
                foundDestroyed = false;
            }

            //
            // With ordering
            //
            foreach (KeyValuePair<OrderingLevel, List<IReplayable>> pair in _replayables)
                
            {
                for (int count = pair.Value.Count, i = 0; i < count; ++i)
                {
                    if (((IGameObject)pair.Value[i]).gameObject.activeInHierarchy)
                    {
                        try
                        {
                            pair.Value[i].ReplayPostUpdate();
                        }
                        catch (Exception e)
                        {
                            foundDestroyed |= pair.Value[i].IsDestroyed();
                            Debug.LogException(e);
                        }
                    }
                }
            }

            //
            // After replayablesPostUpdate possibly some objects are no longer valid
            //
            if (foundDestroyed)
            {
                RemoveNullOccurences();
                foundDestroyed = false;
            }
        }

        /// <summary>
        /// Resets the tick and empties every registration store. The pending removal queue and the
        /// dirty flag are left as they are.
        /// </summary>
        void Init()
        {
            _tick = 0;

            foreach (KeyValuePair<OrderingLevel, List<IReplayable>> pair in _replayables)
            {
                pair.Value.Clear();
            }

            _unreplayables.Clear();
            _objects.Clear();
        }

        /// <summary>
        /// Removes destroyed entries from all three stores. Keys are collected first because a
        /// SortedList cannot be modified while it is being enumerated, and the same key list is
        /// cleared and reused for _objects.
        /// </summary>
        private void RemoveNullOccurences()
        {
            foreach (KeyValuePair<OrderingLevel, List<IReplayable>> pair in _replayables)
            {
                pair.Value.RemoveAll(item => item.IsDestroyed());
            }

            List<string> toRemove = new List<string>(_objects.Count);
            foreach (KeyValuePair<string, IReplayable> pair in _unreplayables)
            {
                if (pair.Value.IsDestroyed()) toRemove.Add(pair.Key);
            }
            for (int i = 0; i < toRemove.Count; i++)
            {
                _unreplayables.Remove(toRemove[i]);
            }
            toRemove.Clear();

            foreach (KeyValuePair<string, Component> pair in _objects)
            {
                if (pair.Value.IsComponentDestroyed()) toRemove.Add(pair.Key);
            }
            for (int i = 0; i < toRemove.Count; i++)
            {
                _objects.Remove(toRemove[i]);
            }
        }

        /// <summary>
        /// Registrations are cleared only when there is no master loader or the loaded scene is the
        /// master scene, so loading any other scene keeps them.
        /// </summary>
        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (AsyncSceneLoaderBase.masterInstance == null || AsyncSceneLoaderBase.masterInstance.sceneName == scene.name)
            {
                Init();

                // Enable to call Awake on next frame
                if (_instance != null)
                {
                    _instance.enabled = true;
                }
            }
        }

        /// <summary>
        /// Checks for this exact instance. A different object that carries the same replay id is
        /// reported as not registered.
        /// </summary>
        public bool IsRegistered(IReplayable replayable)
        {
            bool isRegistered = false;

            if (_unreplayables.ContainsValue(replayable))
            {
                isRegistered = true;
            }
            else if (_replayables[replayable.orderingLevel].Contains(replayable))
            {
                isRegistered = true;
            }

            return isRegistered;
        }

        /// <summary>
        /// Covers both kinds of registration. A null or empty id always gives false.
        /// </summary>
        public bool IsRegistered(string replayId)
        {
            bool isRegistered = false;

            if (string.IsNullOrEmpty(replayId) == false)
            {
                if (GetIReplayableFromID(replayId) != null || _unreplayables.ContainsKey(replayId))
                {
                    isRegistered = true;
                }
            }

            return isRegistered;
        }

        /// <summary>
        /// Overwrites the replayable's id before registering, even if it already had one.
        /// </summary>
        public void Register(IReplayable replayable, string replayId)
        {
            replayable.replayId = replayId;
            Register(replayable);
        }

        /// <summary>
        /// Null-or-empty ids and repeat registrations of the same instance are logged and ignored.
        /// Any exception, such as a duplicate id in _objects, is caught and logged as a failed
        /// registration.
        /// </summary>
        public void Register(IReplayable replayable)
        {
            try
            {
                if (replayable.IsDestroyed() == false)
                {
                    if (string.IsNullOrEmpty(replayable.replayId))
                    {
                        Debug.LogWarningFormat(((IGameObject)replayable).gameObject, "No replay ID, ignore registration ({0})", replayable.GetName());
                        return;
                    }

                    if (IsRegistered(replayable))
                    {
                        Debug.LogWarningFormat(((IGameObject)replayable).gameObject, "Already registered ({0})", replayable.GetName());
                        return;
                    }

                    // Added to the index before either store, so a duplicate id throws here before
                    // any level list or _unreplayables is changed.
                    _objects.Add(replayable.replayId, (Component)replayable);

                    if (replayable is ReplayBehaviour)
                    {
                        _unreplayables.Add(replayable.replayId, replayable);
                    }
                    else
                    {
                        if (replayable.orderingLevel == OrderingLevel.Unordered)
                        {
                            // Only Unordered needs the dirty flag, because the other level lists
                            // keep their registration order.
                            _replayablesIsDirty = true;
                        }
                        _replayables[replayable.orderingLevel].Add(replayable);
                    }
                }
            }
            catch (Exception e)
            {
                if (!((IGameObject)replayable).gameObject.IsComponentDestroyed())
                {
                    Debug.LogErrorFormat(((IGameObject)replayable).gameObject, "Registration failed for {0}", replayable.GetFullName());
                }
                else
                {
                    Debug.LogErrorFormat("Registration failed for {0}", replayable.GetName());
                }
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// The index removal decides everything: an id that was never registered, or was already
        /// removed, makes this a no-op. ReplayBehaviour entries leave at once, and others wait in
        /// the removal queue.
        /// </summary>
        public void Unregister(IReplayable replayable)
        {
            // Do not deselect during destruction and make sure id is registered
            if (!string.IsNullOrEmpty(replayable.replayId) && _objects.Remove(replayable.replayId))
            {
                if (replayable is ReplayBehaviour)
                {
                    _unreplayables.Remove(replayable.replayId);
                }
                else
                {
                    try
                    {
                        _replayablesToRemove.Add(replayable);
                    }
                    catch (Exception e)
                    {
                        Debug.LogErrorFormat(((IGameObject)replayable).gameObject, "Unregistration failed for {0}", replayable.GetFullName());
                        Debug.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// A reverse lookup through the index with IndexOfValue, a linear scan. On a miss, a
        /// ReplayBehaviour is ensured on the component's GameObject and this call still returns an
        /// empty string.
        /// </summary>
        public string GetReplayUniqueId(Component component)
        {
            if (component == null)
            {
                return string.Empty;
            }

            int index = _objects.IndexOfValue(component);
            if (index >= 0)
            {
                return _objects.Keys[index];
            }

            component.gameObject.GetComponentOrAdd<ReplayBehaviour>();
            return string.Empty;
        }

        public string GetReplayUniqueId(IGameObject obj)
        {
            // An IGameObject that is not a Component becomes null in the as-cast, so it also
            // yields an empty string.
            return obj == null ? string.Empty : GetReplayUniqueId(obj as Component);
        }

        public Component GetReplayComponent(string id)
        {
            if (id == string.Empty)
            {
                return null;
            }

            // TryGetValue leaves component null when the id is absent.
            _objects.TryGetValue(id, out Component component);
            return component;
        }

        /// <summary>
        /// Returns the last matching component on the registered object, or default when none
        /// matches. When T is an IActivable type, only components whose active flag is set count.
        /// </summary>
        public T GetReplayObjectComponent<T>(string id)
        {
            T found = default;

            if (id != string.Empty)
            {
                bool checkActive = typeof(IActivable).IsAssignableFrom(typeof(T));

                int count = 0;
                // The indexer requires the id to be registered.
                T[] components = _objects[id].GetComponents<T>();
                foreach (T component in components)
                {
                    if (checkActive)
                    {
                        IActivable c = component as IActivable;
                        if (c != null && c.active)
                        {
                            found = component;
                            ++count;
                        }
                    }
                    else
                    {
                        found = component;
                        ++count;
                    }
                }
            }

            return found;
        }

        #region Logger

        /// <summary>
        /// Created lazily on first use. If no ILogging implementation is available it stays null
        /// and the lookup is retried on the next access.
        /// </summary>
        static ILogger _logger;
        static public ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    ILogging l = Implementator.Get<ILogging>();
                    if (l != null)
                    {
                        _logger = l.Get("UnityLogger", "RM");
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// Calls to these three methods are dropped unless the calling code defines the
        /// DEBUG_REPLAYMANAGER symbol, so their arguments are not even evaluated otherwise.
        /// </summary>
        [Conditional("DEBUG_REPLAYMANAGER")]
        static public void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_REPLAYMANAGER")]
        static public void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [Conditional("DEBUG_REPLAYMANAGER")]
        static public void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }

        #endregion
    }
}
