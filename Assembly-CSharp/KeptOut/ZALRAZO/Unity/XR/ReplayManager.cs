#define DEBUG_REPLAYMANAGER_UPDATE

using ZALRAZO.Unity;
using ZALRAZO.Unity.FileDialog;
using ZALRAZO.Unity.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using ZALRAZO.Utils.Threading;
using ZALRAZO.Utils.Log;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Extensions;
using Ionic.Zip;
using ZALRAZO.Math;
using Debug = UnityEngine.Debug;
using ILogger = ZALRAZO.Utils.Log.ILogger;
using ThreadPriority = System.Threading.ThreadPriority;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Singleton class for recording and replaying the actions of all registered IReplayable monobehaviours.
    /// </summary>
    [AddComponentMenu("ZALRAZO/Manager/Replay Manager")]
    public class ReplayManager : MonoBehaviour
    {
        const string GUI_REG_KEY = "ZALRAZO.Unity.XR.ReplayManager.showGUI";

        /// <summary>
        /// Specifies a consistent order of calling the various update functions of IReplayable objects
        /// </summary>
        public enum OrderingLevel
        {
            Ordered = -1,
            Unordered1,
            Unordered2,
            Unordered3
        }



        /// <summary>
        /// Set to true on registration or deletion request
        /// </summary>
        bool _replayablesIsDirty = false;

        private ReplayManagerData replayData = new ReplayManagerData();
        private SortedList<string, IReplayable> _unreplayables = new SortedList<string, IReplayable>();
        private Dictionary<ReplayManager.OrderingLevel, List<IReplayable>> _replayables = new Dictionary<OrderingLevel, List<IReplayable>>(5);
        private List<IReplayable> _replayablesToRemove = new List<IReplayable>();
        private SortedList<String, ReplayableData> _replayablesData = new SortedList<String, ReplayableData>();
        private SortedList<String, GameObject> _objects = new SortedList<String, GameObject>(500);
        private SortedList<String, IReplayable> _loadables = new SortedList<String, IReplayable>();


        #region [ Static ]

        /// <summary>
        /// Internal class for simple list/dictionary management
        /// </summary>
        class ReplayableData
        {
            static int counter = 0;
            int id = 0;

            public bool serializable { get; private set; }
            public IReplayData replayData;
            public string gameObjectName { get; private set; }
            public string validGameObjectFilename { get; private set; }
            public string validReplayIdFilename { get; private set; }
            public string validTypeFilename { get; private set; }
            public string filename { get { return string.Format("{0}-{1}({2})-{3}.json", id, validGameObjectFilename, validTypeFilename, validReplayIdFilename); } }

            public ReplayableData(IReplayable replayable)
            {
                gameObjectName = ((IGameObject)replayable).gameObject.name;
                if (replayable.replayId.StartsWith("@"))
                {
                    this.serializable = false;
                }
                else
                {
                    this.serializable = true;
                    this.replayData = replayable.replayData;
                    this.validGameObjectFilename = string.Concat(((IGameObject)replayable).gameObject.name.Split(System.IO.Path.GetInvalidFileNameChars()));
                    this.validReplayIdFilename = replayable.replayId.Trim(System.IO.Path.GetInvalidFileNameChars());
                    this.validTypeFilename = ((MemberInfo)replayable.GetType()).Name.Trim(System.IO.Path.GetInvalidFileNameChars());
                    id = counter++;
                }
            }

            public static void Reset()
            {
                ReplayableData.counter = 0;
            }
        }

        /// <summary>
        /// Replay session data: tick/time matching, item names and serialized item files
        /// </summary>
        class ReplayManagerData
        {
            public SortedList<long, float> timeMatch;
            public SortedList<string, string> namedItems;
            public SortedList<string, string> serializedItems;
            public long startFlag = -1;
            public long stopFlag = -1;

            public ReplayManagerData()
            {
                timeMatch = new SortedList<long, float>();
                namedItems = new SortedList<string, string>();
                serializedItems = new SortedList<string, string>();
            }
        }

        public struct LoadData
        {
            public long tickMin;
            public long tickMax;
            public float timeMatchMin;
            public float timeMatchMax;
            public float ratio;
            public long previousTick;
            public long newTick;
            public float elapsedTime;
        }
        #endregion


        public long firstTick
        {
            get
            {
                if (replayData.timeMatch.Count > 0)
                    return replayData.timeMatch.First().Key;
                else
                    return 0;
            }
        }

        public long lastTick
        {
            get
            {
                if (replayData.timeMatch.Count > 0)
                    return replayData.timeMatch.Last().Key;
                else
                    return 0;
            }
        }

        public float firstTime
        {
            get
            {
                if (replayData.timeMatch.Count > 0)
                    return replayData.timeMatch.First().Value;
                else
                    return 0;
            }
        }

        public float lastTime
        {
            get
            {
                if (replayData.timeMatch.Count > 0)
                    return replayData.timeMatch.Last().Value;
                else
                    return 0;
            }
        }


        /// <summary>
        /// Searches for a registered replayable object with a given replay ID.  
        /// </summary>
        /// <param name="replayId">The ID to search for.</param>
        /// <returns>An object with a corresponding replay ID, or null if none are found.</returns>
        private IReplayable GetIReplayableFromID(string replayId)
        {
            IReplayable replayable = null;

            foreach (KeyValuePair<OrderingLevel, List<IReplayable>> kv in _replayables)
            {
                for (int i = 0; i < kv.Value.Count; i++)
                {
                    if (kv.Value[i].replayId == replayId)
                    {
                        replayable = kv.Value[i];
                        break;
                    }
                }

                if (replayable != null)
                    break;
            }

            return replayable;
        }




        public enum State
        {
            None,
            Recording,
            Replaying,
            Saving,
            Loading,
            ReplayPause,
            RecordPause,
            ReplayWarmup,
            RestartRecord,
            Ready
        }

        State _state = State.None;
        public State state
        {
            get { return _state; }
            set
            {
                if (_state != value)
                {
                    try { if (OnStateChange != null) OnStateChange(value); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                _state = value;
            }
        }


        public delegate void ReplayManagerPrepareDelegate();

        public delegate void ReplayManagerUpdateEvent();
        public event ReplayManagerUpdateEvent OnPreUpdate;
        public event ReplayManagerUpdateEvent OnPostUpdate;
        event ReplayManagerUpdateEvent OnLocalUpdate;

        public delegate void ReplayManagerStateChangeEvent(State state);
        public event ReplayManagerStateChangeEvent OnStateChange;

        long tick;
        public static long currentTick
        {
            get
            {
                if (_instance)
                    return _instance.tick;
                else
                    return -1;
            }
        }

        float replaySpeed = 1.0f, recordSpeed = 1.0f;

        public float speed
        {
            get
            {
                float value = 0;
                switch (state)
                {
                    case State.Recording: value = recordSpeed; break;
                    case State.Replaying: value = replaySpeed; break;
                }
                return value;
            }
            set
            {
                if (state == State.Replaying)
                    replaySpeed = value;
            }
        }

        float progressTime = 0;
        bool allowFrameReplay = false;

        public KeyCode control = KeyCode.F11, modifier = KeyCode.LeftControl;


        long subtick = 0;

        Sequence OnSceneReady;

        [System.NonSerialized]
        static PreDefaultTime _preDefaultTime;
        public static PreDefaultTime preDefaultTime
        {
            get
            {
                if (_preDefaultTime == null)
                {
                    _preDefaultTime = (PreDefaultTime)UnityEngine.Resources.FindObjectsOfTypeAll<PreDefaultTime>().FirstOrDefault();
                    if (_preDefaultTime == null)
                    {
                        _preDefaultTime = new GameObject("ReplayManager.preDefaultTime").AddComponent<PreDefaultTime>();
                    }
                    _preDefaultTime.gameObject.SetActive(true);
                }

                return _preDefaultTime;
            }
        }

        [System.NonSerialized]
        static PostDefaultTime _postDefaultTime;
        public static PostDefaultTime postDefaultTime
        {
            get
            {
                if (_postDefaultTime == null)
                {
                    _postDefaultTime = (PostDefaultTime)UnityEngine.Resources.FindObjectsOfTypeAll<PostDefaultTime>().FirstOrDefault();
                    if (_postDefaultTime == null)
                    {
                        _postDefaultTime = new GameObject("ReplayManager.postDefaultTime").AddComponent<PostDefaultTime>();
                    }
                    _postDefaultTime.gameObject.SetActive(true);
                }

                return _postDefaultTime;
            }
        }

        static bool IsDestroyed(GameObject obj)
        {
            if (obj != null && !obj.Equals(null))
                return false;
            else
                return true;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void BeforeGameLoad()
        {

        }
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void AfterGameLoad()
        {

        }


        [System.NonSerialized]
        static ReplayManager _instance;
        public static ReplayManager GetOrCreateInstance()
        {
            if (_instance == null || IsDestroyed(_instance.gameObject))
            {
                if (!ZALRAZO.Unity.PreDefaultTime.applicationQuit)
                {
                    ReplayManager obj = FindObjectOfType<ReplayManager>();
                    if (obj == null)
                    {
                        obj = new GameObject("ReplayManager").AddComponent<ReplayManager>();
                        return obj;
                    }
                    else
                        return obj;
                }
            }

            return _instance;
        }

        public static bool isInstantiated
        {
            get { return _instance != null; }
        }

        public static ReplayManager instance
        {
            get { return GetOrCreateInstance(); }
        }

        public static string GenerateReplayId()
        {
            return Guid.NewGuid().ToString();
        }


        void OnEnable()
        {
            indent++;

            AssignFilePrePostEvents();

            indent--;
        }

        [System.NonSerialized]
        static string loadFilename;

        static void RegisterInstance(ReplayManager component)
        {
            _instance = component;

            _instance._replayables.Add(OrderingLevel.Ordered, new List<IReplayable>(100));
            _instance._replayables.Add(OrderingLevel.Unordered1, new List<IReplayable>(100));
            _instance._replayables.Add(OrderingLevel.Unordered2, new List<IReplayable>(100));
            _instance._replayables.Add(OrderingLevel.Unordered3, new List<IReplayable>(100));

            SceneManager.sceneLoaded += _instance.OnSceneLoaded;

            DontDestroyOnLoad(component.gameObject);
            if (!component.gameObject.name.Contains("instance"))
            {
                component.gameObject.name += ".instance";
            }
        }


        void Awake()
        {
            if (_instance == null || IsDestroyed(_instance.gameObject))
            {
                RegisterInstance(this);
                NotifyManager.instance.OnMessageWithResult += OnMessageWithResult;
            }
            else
            {
                if (_instance != this)
                {
                    this.enabled = false;
                    DestroyImmediate(this.gameObject);
                }
            }
        }


        object[] OnMessageWithResult(MonoBehaviour sender, string message, params object[] parameters)
        {
            if (message == "save_system_save")
            {
                var name = ZALRAZO.Unity.XR.SaveSystem.ReplayManagerSaveSystem.SaveCurrentScene(this._replayables, this._unreplayables);
                return new object[] { name };
            }
            else if (message == "save_system_load")
            {
                var loader = new XR.SaveSystem.SaveSystemLoader();
                loader.ID = "02_replayManagerSaveFile";
                loader.formattedID = "Chargement des données génériques";
                loader.state = XR.SaveSystem.SaveSystemLoader.State.Waiting;
                loader.StartEvent += () =>
                {
                    base.StartCoroutine(XR.SaveSystem.ReplayManagerSaveSystem.Load(loader, parameters[0].ToString(), this._replayables, this._unreplayables));
                };

                return new object[] { loader };
            }

            return null;
        }


        void OnDestroy()
        {
            if (_instance == this)
            {
                if (NotifyManager.isInstantiated)
                    NotifyManager.instance.OnMessageWithResult -= OnMessageWithResult;

                WaitThreads();
                PlayerPrefs.SetInt(GUI_REG_KEY, 0);
                _instance = null;
                loadFilename = null;
            }
        }


        void Update()
        {
            indent++;

            progressTime += UnityEngine.Time.deltaTime * speed;

            switch (state)
            {
                case State.None:
                case State.Recording:
                    try { if (OnPreUpdate != null) OnPreUpdate(); }
                    catch (Exception e) { Debug.LogException(e); }

                    InternalUpdate();
                    UpdateSave(state == State.Recording);

                    try { if (OnPostUpdate != null) OnPostUpdate(); }
                    catch (Exception e) { Debug.LogException(e); }

                    break;

                case State.Replaying:
                    foreach (var item in Preload()) { }
                    UpdateLoad();
                    InternalUpdate();
                    break;
            }

            indent--;

            try { if (OnLocalUpdate != null) OnLocalUpdate(); }
            catch (Exception e) { Debug.LogException(e); }
        }


        public void UpdateSave(bool saveData = true)
        {
            indent++;

            if (!replayData.timeMatch.ContainsKey(tick))
            {
                replayData.timeMatch.Add(tick, progressTime);

                if (saveData)
                {
                    foreach (KeyValuePair<OrderingLevel, List<IReplayable>> kv in _replayables)
                    {
                        for (int i = 0, c = kv.Value.Count; i < c; i++)
                        {
                            kv.Value[i].SaveData(tick, subtick);
                            subtick++;
                        }
                    }
                }
            }

            indent--;

            tick++;
        }

        public LoadData load;


        void UpdateLoad(long forceTick = -1)
        {
            indent++;

            if (forceTick >= 0)
            {
                load.newTick = forceTick;
            }

            load.ratio = 0;

            if (forceTick < 0)
            {
                load.elapsedTime = progressTime;
                load.newTick = replayData.timeMatch.Values.BinarySearch(load.elapsedTime);
                if (load.newTick < 0)
                {
                    load.tickMin = (~load.newTick) - 1;
                    load.tickMax = (~load.newTick) + 0;

                    if (load.tickMin < firstTick)
                        load.tickMin = firstTick;

                    if (load.tickMax > lastTick)
                        load.tickMax = lastTick;

                    try
                    {
                        load.timeMatchMin = replayData.timeMatch[load.tickMin];
                        load.timeMatchMax = replayData.timeMatch[load.tickMax];
                    }
                    catch (KeyNotFoundException)
                    {
                        foreach (KeyValuePair<long, float> kv in replayData.timeMatch)
                        {
                        }
                        throw;
                    }

                    load.newTick = load.tickMin;
                    load.ratio = MathFuncs.Linearize(
                        load.timeMatchMin, 0,
                        load.timeMatchMax, 1,
                        load.elapsedTime);
                }
            }

            if (load.newTick >= firstTick && load.newTick <= lastTick)
            {
                if (load.newTick == load.previousTick && !allowFrameReplay)
                {
                    foreach (KeyValuePair<OrderingLevel, List<IReplayable>> kv in _replayables)
                    {
                        for (int i = 0, c = kv.Value.Count; i < c; i++)
                        {
                            if (kv.Value[i].replayData != null)
                            {
                                kv.Value[i].replayData.ratio = load.ratio;
                            }
                        }
                    }
                }
                else
                {
                    for (long t = load.previousTick + 1; t <= load.newTick; t++)
                    {
                        float ratio = load.ratio;
                        if (t < load.newTick)
                            ratio = 1;

                        foreach (KeyValuePair<OrderingLevel, List<IReplayable>> kv in _replayables)
                        {
                            for (int i = 0, c = kv.Value.Count; i < c; i++)
                            {
                                kv.Value[i].LoadData(t, subtick, ratio);
                                subtick++;
                            }
                        }

                        if (t < load.newTick)
                            InternalUpdate();

                        tick = t;
                    }
                }
            }

            load.previousTick = tick;

            indent--;
        }

        void InternalUpdate()
        {
            indent++;

            bool nullhits = false;

            if (_replayablesToRemove.Count > 0)
            {
                foreach (IReplayable r in _replayablesToRemove)
                {
                    if (IGameObjectHelper.IsDestroyed(r))
                    {
                        nullhits = true;
                    }
                    else
                    {
                        foreach (KeyValuePair<OrderingLevel, List<IReplayable>> kv in _replayables)
                        {
                            if (kv.Value.Contains(r))
                            {
                                kv.Value.Remove(r);
                                break;
                            }
                        }
                    }
                }
                _replayablesToRemove.Clear();
                _replayablesIsDirty = true;

                if (nullhits)
                {
                    RemoveNullOccurences();
                    nullhits = false;
                }
            }

            if (_replayablesIsDirty && !waitingForInitialization)
            {
                _replayables[OrderingLevel.Ordered].Sort((x, y) => { return x.replayId.CompareTo(y.replayId); });
                _replayablesIsDirty = false;
            }

            indent++;

            foreach (KeyValuePair<OrderingLevel, List<IReplayable>> kv in _replayables)
            {
                for (int i = 0, c = kv.Value.Count; i < c; i++)
                {
                    try { kv.Value[i].ReplayPreUpdate(); }
                    catch (Exception e)
                    {
                        nullhits |= IGameObjectHelper.IsDestroyed(kv.Value[i]);
                        Debug.LogException(e);
                    }
                }
            }

            if (nullhits)
            {
                RemoveNullOccurences();
                nullhits = false;
            }

            indent--;

            indent++;

            foreach (KeyValuePair<OrderingLevel, List<IReplayable>> kv in _replayables)
            {
                for (int i = 0, c = kv.Value.Count; i < c; i++)
                {
                    IReplayable r = kv.Value[i];
                    switch (state)
                    {
                        case State.Recording: r.ReplayUpdateRecording(); break;
                        case State.Replaying: r.ReplayUpdateReplaying(); break;
                    }
                    r.ReplayUpdate();
                }
            }

            indent--;

            indent++;

            foreach (KeyValuePair<OrderingLevel, List<IReplayable>> kv in _replayables)
            {
                for (int i = 0, c = kv.Value.Count; i < c; i++)
                {
                    kv.Value[i].ReplayPostUpdate();
                }
            }

            indent--;

            indent--;
        }


        void Init()
        {
            tick = 0;
            subtick = 0;
            ReplayableData.Reset();

            _replayablesData.Clear();
            foreach (var kv in _replayables)
            {
                kv.Value.Clear();
            }
            _unreplayables.Clear();

            _loadables.Clear();
            _objects.Clear();

            load.previousTick = -1;

            if (replayData != null)
            {
                int i = replayData.serializedItems.Count;
            }

            replayData = new ReplayManagerData();
        }

        public void SetStartFlag()
        {
            replayData.startFlag = tick;
        }

        public void SetStopFlag()
        {
            replayData.stopFlag = tick;
        }



        int saveCounter = 0;


        public void RestartRecordFromZero(bool save, bool loadLevel)
        {
            if (NotifyManager.isInstantiated)
                NotifyManager.instance.deferred = true;

            if (save)
            {
                if (state == State.Recording)
                {
                    SaveToFile();
                }
                else
                {
                    state = State.Ready;
                }
            }
            else
            {
                state = State.Ready;
            }


            ReplayManagerUpdateEvent update = null;
            update = () =>
            {
                if (state == State.Ready)
                {
                    OnLocalUpdate -= update;
                    DeleteTempPath();

                    progressTime = 0;

                    replayData.serializedItems.Clear();

                    Init();
                    this.enabled = false;

                    if (loadLevel)
                        SceneManager.LoadScene(SceneManager.GetActiveScene().name);

                    state = State.RestartRecord;
                    OnSceneReady = new Sequence()
                    {
                        OnComplete = () =>
                        {
                            state = State.Recording;
                            try { if (OnStateChange != null) OnStateChange(state); }
                            catch (Exception e) { Debug.LogException(e); }
                        }
                    };

                    if (NotifyManager.isInstantiated)
                        NotifyManager.instance.deferred = false;
                }
            };
            OnLocalUpdate += update;
        }

        void RemoveNullOccurences()
        {
            foreach (KeyValuePair<OrderingLevel, List<IReplayable>> kv in _replayables)
            {
                kv.Value.RemoveAll((item) => { return IGameObjectHelper.IsDestroyed(item); });
            }

            List<string> keysToRemove = new List<string>(_objects.Count);
            foreach (KeyValuePair<string, IReplayable> kv in _unreplayables)
            {
                if (IGameObjectHelper.IsDestroyed(kv.Value))
                    keysToRemove.Add(kv.Key);
            }
            for (int i = 0; i < keysToRemove.Count; i++)
            {
                _unreplayables.Remove(keysToRemove[i]);
            }

            keysToRemove.Clear();
            foreach (KeyValuePair<string, GameObject> kv in _objects)
            {
                if (IGameObjectHelper.IsComponentDestroyed(kv.Value))
                    keysToRemove.Add(kv.Key);
            }
            for (int i = 0; i < keysToRemove.Count; i++)
            {
                _objects.Remove(keysToRemove[i]);
            }
        }


        public void RestartRecordFromNow()
        {
            if (state == State.Replaying || state == State.None)
            {
                state = State.Recording;

                DeleteTempPath();

                SortedList<long, float> tmp = new SortedList<long, float>();
                foreach (KeyValuePair<long, float> kv in replayData.timeMatch)
                {
                    if (kv.Key <= tick)
                        tmp.Add(kv.Key, kv.Value);
                }
                replayData.timeMatch = tmp;

                replayData.serializedItems.Clear();
            }
        }

        public void Replay(long forceTick)
        {
            progressTime = 0;
            DG.Tweening.DOTween.KillAll(false);
            indent++;
            switch (state)
            {
                case State.Recording:
                    SaveToFile();
                    break;

                case State.Replaying:
                    state = State.Ready;
                    break;
            }
            indent--;

            ReplayManagerUpdateEvent update = null;
            update = () =>
            {
                if (state == State.Ready)
                {
                    OnLocalUpdate -= update;
                    state = State.Replaying;

                    if (forceTick > tick)
                    {
                        Playback(forceTick, tick);
                    }
                    else
                    {
                        replayData.serializedItems.Clear();

                        List<IReplayable> dontDestroyOnLoadItems = new List<IReplayable>();
                        foreach (KeyValuePair<OrderingLevel, List<IReplayable>> kv in _replayables)
                        {
                            dontDestroyOnLoadItems.AddRange(kv.Value);
                        }

                        Init();
                        this.enabled = false;
                        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
                        OnSceneReady = new Sequence()
                        {
                            OnComplete = () =>
                            {
                                try { if (OnStateChange != null) OnStateChange(state); }
                                catch (Exception e) { Debug.LogException(e); }

                                foreach (IReplayable r in dontDestroyOnLoadItems)
                                {
                                    if (!IGameObjectHelper.IsDestroyed(r))
                                        Register(r);
                                }

                                Playback(forceTick, 0);
                            }
                        };
                    }
                }
            };
            OnLocalUpdate += update;

        }

        void Playback(long startTick, long firstTick = 0)
        {
            indent++;
            try
            {
                progressTime = replayData.timeMatch[startTick];
                UpdateLoad(startTick);
                DG.Tweening.DOTween.CompleteAll(false);
            }
            catch (KeyNotFoundException e)
            {
                Debug.LogException(e);
                foreach (KeyValuePair<long, float> kv in replayData.timeMatch)
                {
                    System.Diagnostics.Debug.WriteLine("timeMatch[{0:D4}] = {1:F4}", kv.Key, kv.Value);
                }
            }
            indent--;
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (AsyncSceneLoaderBase.masterInstance == null || AsyncSceneLoaderBase.masterInstance.sceneName == scene.name)
            {
                Init();
                if (_instance != null)
                {
                    _instance.enabled = true;
                }
            }
        }



        /// <summary>
        /// Checks if an object is registered with the replay manager.  
        /// </summary>
        /// <param name="gameObject">The object to check.</param>
        /// <returns>True if the object is registered, false if it is not.</returns>
        public bool IsRegistered(GameObject gameObject)
        {
            bool output = false;

            if (_objects.ContainsValue(gameObject))
                output = true;

            return output;
        }

        /// <summary>
        /// Checks if an object is registered with the replay manager.  
        /// </summary>
        /// <param name="replayable">The object to check.</param>
        /// <returns>True if the object is registered, false if it is not.</returns>
        public bool IsRegistered(IReplayable replayable)
        {
            bool output = false;

            if (_unreplayables.ContainsValue(replayable))
            {
                output = true;
            }
            else
            {
                foreach (KeyValuePair<OrderingLevel, List<IReplayable>> kv in _replayables)
                {
                    if (kv.Value.Contains(replayable))
                    {
                        output = true;
                        break;
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Checks if an object with the given ID is registered with the replay manager.  
        /// </summary>
        /// <param name="replayId">The unique identifier to check for.</param>
        /// <returns>True if the replayId is found registered, false if it is not.</returns>
        public bool IsRegistered(string replayId)
        {
            bool output = false;

            if (!string.IsNullOrEmpty(replayId))
                if (GetIReplayableFromID(replayId) != null || _unreplayables.ContainsKey(replayId))
                    output = true;

            return output;
        }


        public const string IGNORE_ID_TAG = "@";

        /// <summary>
        /// Registers a replayable behavior with the replay manager by its name.  
        /// </summary>
        ///
        /// <remarks>  
        /// Only one occurence of any ID can be registered with the replay manager at any given time.  Registrations MUST
        /// be unique.  That is, the naming convention of replayables should never be context dependent, because this
        /// class only keeps track of objects by their unique IDs.  For example, if you register two toggle buttons
        /// with the ID "ToggleButton",  only one will be registered.  The second instance will overwrite the first.
        /// 
        /// To eliminate this problem, your replayable should implement IReplayable.replayId to return a unique string
        /// that corresponds to the object it is attached to.  
        /// </remarks>
        /// 
        /// <param name="name">The replay ID of the behavior to register.</param>
        /// <param name="replayable">The behavior to register.</param>
        public void Register(IReplayable replayable, string replayId)
        {
            replayable.replayId = replayId;
            Register(replayable);
        }

        /// <summary>
        /// Registers a replayable behavior with the replay manager by its replay ID.  
        /// </summary>
        ///
        /// <remarks>  
        /// Only one occurence of any ID can be registered with the replay manager at any given time.  Registrations MUST
        /// be unique.  That is, the naming convention of replayables should never be context dependent, because this
        /// class only keeps track of objects by their unique IDs.  For example, if you register two toggle buttons
        /// with the ID "ToggleButton",  only one will be registered.  The second instance will overwrite the first.
        /// 
        /// To eliminate this problem, your replayable should implement IReplayable.replayId to return a unique string
        /// that corresponds to the object it is attached to.  
        /// </remarks>
        /// 
        /// <param name="name">The replay ID of the behavior to register.</param>
        /// <param name="replayable">The behavior to register.</param>
        public void Register(IReplayable replayable, ReplayManager.OrderingLevel orderingLevel = OrderingLevel.Ordered)
        {
            try
            {
                if (!IGameObjectHelper.IsDestroyed(replayable))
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


                    indent++;

                    _objects.Add(replayable.replayId, ((IGameObject)replayable).gameObject);
                    replayable.ReplayAwake();

                    if (replayable is ReplayBehaviour)
                        _unreplayables.Add(replayable.replayId, replayable);
                    else
                    {
                        if (orderingLevel == OrderingLevel.Ordered)
                            _replayablesIsDirty = true;
                        _replayables[orderingLevel].Add(replayable);
                    }

                    if (state == State.Loading || state == State.Replaying || state == State.ReplayWarmup)
                    {
                        _loadables.Add(replayable.GetName(), replayable);
                    }

                    indent--;
                }
            }
            catch (Exception e)
            {
                if (!IGameObjectHelper.IsComponentDestroyed(((IGameObject)replayable).gameObject))
                    Debug.LogErrorFormat(((IGameObject)replayable).gameObject, "Registration failed for {0}", replayable.GetName());
                else
                    Debug.LogErrorFormat("Registration failed for {0}", replayable.GetName());
                Debug.LogException(e);
            }
        }


        /// <summary>
        /// Removes a replayable behavior from the replay manager.   
        /// </summary>
        /// <param name="replayable">The object to remove from the replay manager.</param>
        public void Unregister(IReplayable replayable)
        {
            indent++;
            if (_objects.Remove(replayable.replayId))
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
                        _replayablesData.Add(replayable.replayId, new ReplayableData(replayable));
                    }
                    catch (Exception e)
                    {
                        Debug.LogErrorFormat(((IGameObject)replayable).gameObject, "Unregistration failed for {0}", replayable.GetName());
                        Debug.LogException(e);
                    }
                }
            }
            indent--;
        }


        /// <summary>
        /// Gets the replay unique ID assigned to a specific game object
        /// </summary>
        /// <param name="obj">The object to check.</param>
        /// <returns>The unique ID for the object or an empty string if no such object was found.</returns>
        public string GetReplayUniqueId(GameObject obj)
        {
            if (obj == null)
                return string.Empty;

            int index = _objects.IndexOfValue(obj);
            if (index >= 0)
                return _objects.Keys[index];
            else
            {
                var replayable = obj.GetComponentOrAdd<ReplayBehaviour>();
                return string.Empty;
            }
        }


        public string GetReplayUniqueId(IGameObject obj)
        {
            if (obj == null)
                return string.Empty;
            return GetReplayUniqueId(obj.gameObject);
        }


        /// <summary>
        /// Get the gameobject associated with a replay ID
        /// </summary>
        /// <param name="id">The string id to search for; this should be identical to the output from SetReplayObject.</param>
        /// <returns>The object with the given replay ID or null if one isn't found.</returns>
        public GameObject GetReplayObject(string id)
        {
            if (id == string.Empty)
                return null;

            GameObject obj;
            _objects.TryGetValue(id, out obj);

            return obj;
        }


        /// <summary>
        /// Get a specific component from one of the registered objects.
        /// </summary>
        /// <param name="id">The string id of the object to retrieve.</param>
        /// <returns>The specified component or null if none is found.</returns>
        public T GetReplayObjectComponent<T>(string id)
        {
            T result = default(T);
            if (id != string.Empty)
            {
                System.Type type = typeof(IActivable);
                bool isActivable = type.IsAssignableFrom(typeof(T));

                int c = 0;
                foreach (T comp in _objects[id].GetComponents<T>())
                {
                    if (isActivable)
                    {
                        var item = comp as IActivable;
                        if (item != null && item.active)
                        {
                            result = comp;
                            c++;
                        }
                    }
                    else
                    {
                        result = comp;
                        c++;
                    }
                }
            }

            return result;
        }


        ISerializer _serializer = null;
        public ISerializer serializer
        {
            get
            {
                if (_serializer == null && Resources.pool)
                {
                    var prefab = Pool<GameObject>.Get("Serializer", typeof(PrefabPool));
                    if (prefab)
                    {
                        var obj = prefab.InstantiateTo(transform, prefab.name);
                        _serializer = obj.GetComponent<ISerializer>();

                        _serializer.Ignore(typeof(IReplayData), new string[] { "tick", "subtick", "ratio", "fd1", "fd2", "previousfd1", "lastFrameLoaded", "lastFrameSaved" });
                        _serializer.Ignore(typeof(Vector3), new string[] { "normalized", "magnitude", "sqrMagnitude" });
                        _serializer.Ignore(typeof(Quaternion), new string[] { "eulerAngles" });
                    }
                }

                return _serializer;
            }
        }


        public static void StringToFile(string text, string filename)
        {
            StreamWriter sw = new StreamWriter(filename);
            sw.Write(text);
            sw.Close();
        }


        ZALRAZO.Utils.Threading.Thread saveToFileThread;
        ZALRAZO.Utils.Threading.Thread loadFromFileThread;
        ZALRAZO.Utils.Threading.Thread preloadThread;

        float saveToFileProgress;
        float loadFromFileProgress;
        float preloadProgress;


        string _tempPath;


        string tempPath
        {
            get
            {
                if (string.IsNullOrEmpty(_tempPath))
                {
                    this.tempPath = ZALRAZO.Utils.IO.PathEx.CombinePaths(System.IO.Path.GetTempPath(), "_XR", System.Guid.NewGuid().ToString());
                }
                return _tempPath;
            }
            set
            {
                _tempPath = value;
                if (!string.IsNullOrEmpty(_tempPath))
                {
                    System.IO.Directory.CreateDirectory(_tempPath);
                }
            }
        }


        bool DeleteTempPath()
        {
            if (System.IO.Directory.Exists(tempPath))
            {
                System.IO.Directory.Delete(tempPath, true);
                tempPath = null;
                return true;
            }
            return false;
        }

        void AssignFilePrePostEvents()
        {
            preDefaultTime.delegateEvents.OnApplicationQuit += () =>
            {
                state = State.None;
                StopThreads();
            };

            preDefaultTime.delegateEvents.OnSceneLoaded += () =>
            {
                if (state == State.Replaying)
                    LoadFromFile();
            };


            EmptyEvent postUpdate = null;

            if (state == State.RestartRecord)
                postUpdate = () =>
                {
                    postDefaultTime.delegateEvents.OnUpdate -= postUpdate;
                    if (this.OnSceneReady != null)
                    {
                        this.OnSceneReady.Complete();
                        this.OnSceneReady = null;
                    }
                };

            if (state == State.Loading || state == State.Replaying)
                postUpdate = () =>
                {
                    if (state == State.ReplayWarmup)
                    {
                        postDefaultTime.delegateEvents.OnUpdate -= postUpdate;

                        this.preloadThread = new ZALRAZO.Utils.Threading.Thread();
                        this.preloadThread.Start(PreloadThreaded, ThreadPriority.Normal);

                        ReplayManagerUpdateEvent update = null;
                        update = () =>
                        {
                            if (state == State.Ready)
                            {
                                OnLocalUpdate -= update;
                                state = State.Replaying;

                                if (this.OnSceneReady != null)
                                {
                                    this.OnSceneReady.Complete();
                                    this.OnSceneReady = null;
                                }
                            }
                        };
                        this.OnLocalUpdate += update;
                    }
                };

            postDefaultTime.delegateEvents.OnUpdate += postUpdate;
        }


        string GetReplayFilename(int id)
        {
            string name = "relecture";
            name = String.Format("{0}_{1:D4}.xrplay", name, id);

            string path;
            if (NotifyManager.isActiveUserAssigned)
                path = NotifyManager.instance.activeUser.GetSessionPath(false);
            else
            {
                Directory.CreateDirectory("Replay");
                path = Path.Combine(XREnvironment.appExePath, "Replay");
            }

            return Path.Combine(path, name);
        }


        string mainFilename
        {
            get { return String.Format("{0}.json", "_"); }
        }


        /// <summary>
        /// Redirects the outputs to a specified textfile and deactivates frame update notification if no code failures have occurred
        /// </summary>
        public void SaveToFile()
        {
            saveCounter++;
            string replayFilename = GetReplayFilename(saveCounter);
            loadFilename = replayFilename;

            State previousState = state;
            state = State.Saving;


            var assetManifest = XREnvironment.manifestFile;


            var pool = Resources.pool;
            var serializer = this.serializer;

            List<IReplayable> items = new List<IReplayable>(100);
            foreach (var kv in _replayables)
            {
                items.AddRange(kv.Value);
            }

            foreach (IReplayable r in items)
                Unregister(r);


            replayData.namedItems.Clear();
            foreach (var kv in _replayablesData)
                replayData.namedItems.Add(kv.Key, kv.Value.gameObjectName);


            saveToFileThread = new ZALRAZO.Utils.Threading.Thread();
            saveToFileThread.Start(() =>
            {
                SaveToFileThreaded(saveToFileThread, this, previousState, serializer, replayFilename, assetManifest);
            }, ThreadPriority.Highest);
            UIMessage.Show(string.Format("Enregistrement de {0}", Path.GetFileName(replayFilename)), "", true, true);
            UIMessage.OnCancel = () =>
            {
                saveToFileThread.Dispose();
                // A cancelled save goes back to recording, so the replayables unregistered for it
                // are registered again.
                foreach (IReplayable r in items)
                    Register(r);
            };
        }


        void SaveToFileThreaded(ZALRAZO.Utils.Threading.Thread thread, ReplayManager replayManager, State previousState, ISerializer serializer, string replayFilename, string manifestFile)
        {
            try
            {
                UIMessage.SetMessage("Serialization");

                int i = 0;
                foreach (var kv in _replayablesData)
                {
#if UNITY_WEBGL
                    UnityEngine.Debug.LogWarningFormat("WebGL code does not appear to write replay data");
#else
                    if (kv.Value.serializable)
                    {
                        string path = Path.Combine(tempPath, kv.Value.filename);
                        var serialized = serializer.SerializeAsString(kv.Value.replayData);

                        File.WriteAllText(path, serialized);

                        replayData.serializedItems.Add(kv.Key, kv.Value.filename);
                    }
#endif

                    i++;

                    saveToFileProgress = (float)i / (float)_replayablesData.Count;
                    UIMessage.SetProgress(saveToFileProgress);

                    if (thread.requestTerminate.WaitOne(0))
                        break;

                    while (PlayMode.application.isPlaying && PlayMode.editor.isPaused)
                        System.Threading.Thread.Sleep(10);
                }


                if (!thread.requestTerminate.WaitOne(0))
                {
                    var serialized = serializer.SerializeAsString(replayData);
                    File.WriteAllText(Path.Combine(tempPath, mainFilename), serialized);



                    var folder = Path.GetDirectoryName(replayFilename);
                    if (!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);
                    else
                    {
                        if (File.Exists(replayFilename))
                            File.Delete(replayFilename);
                    }

                    using (ZipFile zip = new ZipFile(replayFilename))
                    {
                        if (File.Exists(manifestFile))
                        {
                            zip.AddFile(manifestFile, string.Empty);

                            Manifest.Data data = new Manifest.Data();
                            data.Load(manifestFile);

                            zip.Comment = data.asJSON.ToString(ZALRAZO.Utils.JSON.JSONFormat.PrettyPrint);
                        }

                        int fileCount = Directory.GetFiles(tempPath, "*", SearchOption.AllDirectories).Length;
                        int addCount = 0;
                        UIMessage.SetMessage("Compression");
                        zip.AddProgress += (sender, e) =>
                        {
                            switch (e.EventType)
                            {
                                case ZipProgressEventType.Adding_Started: UIMessage.SetProgress(0); break;
                                case ZipProgressEventType.Adding_AfterAddEntry: UIMessage.SetProgress((float)(++addCount) / (float)fileCount); break;
                                case ZipProgressEventType.Adding_Completed: UIMessage.OnCancel = null; break;
                            }

                            if (thread.requestTerminate.WaitOne(0))
                                e.Cancel = true;
                        };
                        zip.AddDirectory(tempPath);

                        UIMessage.SetMessage("Archivage");
                        zip.SaveProgress += (sender, e) =>
                        {
                            switch (e.EventType)
                            {
                                case ZipProgressEventType.Saving_Started:
                                    UIMessage.SetActive(UIMessage.instance.cancelButton, true);
                                    UIMessage.SetProgress(0);
                                    break;

                                case ZipProgressEventType.Saving_AfterWriteEntry:
                                    UIMessage.SetProgress((float)e.EntriesSaved / (float)e.EntriesTotal);
                                    break;

                                case ZipProgressEventType.Saving_Completed:
                                    UIMessage.OnCancel = null;
                                    UIMessage.SetActive(UIMessage.instance.cancelButton, false);
                                    break;
                            }

                            if (thread.requestTerminate.WaitOne(0))
                                e.Cancel = true;
                        };

                        zip.Save();
                    }
                }

                DeleteTempPath();
                if (thread.requestTerminate.WaitOne(0))
                {
                    replayData.serializedItems.Clear();
                    foreach (IReplayable r in replayManager._replayablesToRemove)
                        replayManager._replayablesData.Remove(r.replayId);
                    replayManager.state = State.Recording;
                }
                else
                    replayManager.state = State.Ready;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            UIMessage.Hide();
        }


        public void LoadFromFile()
        {
            State previousState = state;

            state = State.Loading;
            UIMessage.Show(string.Format("Chargement de {0}", Path.GetFileName(loadFilename)), "", true, true);

            loadFromFileThread = new ZALRAZO.Utils.Threading.Thread();
            loadFromFileThread.Start(() =>
            {
                LoadFromFileThreaded(loadFromFileThread, this, previousState, serializer, loadFilename);
            }, ThreadPriority.Highest);
            UIMessage.OnCancel = () =>
            {
                loadFromFileThread.Dispose();
            };
        }

        void LoadFromFileThreaded(ZALRAZO.Utils.Threading.Thread thread, ReplayManager replayManager, State previousState, ISerializer serializer, string replayFilename)
        {
            try
            {
                ZipFile zip = new ZipFile();
                UIMessage.SetMessage("Chargement");
                int readCount = 0;
                zip.ReadProgress += (sender, e) =>
                {
                    switch (e.EventType)
                    {
                        case ZipProgressEventType.Reading_Started:
                            UIMessage.SetActive(UIMessage.instance.cancelButton, true);
                            UIMessage.SetProgress(0);
                            break;

                        case ZipProgressEventType.Reading_AfterReadEntry:
                            UIMessage.SetProgress((float)(++readCount) / (float)e.EntriesTotal);
                            break;

                        case ZipProgressEventType.Reading_Completed:
                            UIMessage.OnCancel = null;
                            UIMessage.SetActive(UIMessage.instance.cancelButton, false);
                            break;
                    }

                    if (thread.requestTerminate.WaitOne(0))
                        e.Cancel = true;
                };

                zip.Initialize(loadFilename);

                UIMessage.SetMessage("Extraction");
                zip.ExtractProgress += (sender, e) =>
                {
                    switch (e.EventType)
                    {
                        case ZipProgressEventType.Extracting_AfterExtractEntry:
                            UIMessage.SetProgress((float)e.EntriesExtracted / (float)e.EntriesTotal);
                            break;

                        case ZipProgressEventType.Reading_Completed:
                            UIMessage.OnCancel = null;
                            UIMessage.SetActive(UIMessage.instance.cancelButton, false);
                            break;

                        case ZipProgressEventType.Extracting_BeforeExtractAll:
                            UIMessage.SetActive(UIMessage.instance.cancelButton, true);
                            UIMessage.SetProgress(0);
                            break;
                    }

                    if (thread.requestTerminate.WaitOne(0))
                        e.Cancel = true;
                };
                zip.ExtractAll(tempPath, ExtractExistingFileAction.OverwriteSilently);
                zip.Dispose();

                var serialized = File.ReadAllText(Path.Combine(tempPath, mainFilename));
                replayData = serializer.DeserializeFromString<ReplayManagerData>(serialized);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            if (thread.requestTerminate.WaitOne(0))
            {
                state = previousState;
            }
            else
                state = State.ReplayWarmup;

            thread.terminated.Set();
        }

        IEnumerable Preload()
        {
            if (_loadables.Count > 0)
            {
                foreach (var pair in _loadables)
                {
                    var replayable = pair.Value;
                    var registeredName = pair.Key;

                    if (replayable.replayData != null)
                        replayable.replayData.Clear();

                    string filename;

                    if (replayable.replayData != null && replayData.serializedItems.TryGetValue(replayable.replayId, out filename))
                    {
                        filename = Path.Combine(tempPath, filename);
                        try
                        {
#if UNITY_WEBGL
                            UnityEngine.Debug.LogWarningFormat("WebGL code does not appear to read replay data");
#else
                            var serialized = File.ReadAllText(filename);

                            replayable.replayData = serializer.DeserializeFromString(serialized, replayable.replayData.GetType()) as IReplayData;
#endif
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                    else
                    {
                        if (!(replayable is ReplayBehaviour)
                            && !replayable.replayId.StartsWith(IGNORE_ID_TAG))
                            Log("Replayable for '{0}' with Id '{1}' may not be serialized.", ((IGameObject)replayable).gameObject.name, replayable.replayId);
                    }


                    yield return pair;
                }

                _loadables.Clear();
            }
            yield return null;
        }


        void PreloadThreaded(ZALRAZO.Utils.Threading.Thread thread)
        {
            try
            {
                UIMessage.SetMessage("Deserialization");
                UIMessage.SetProgress(0);
                if (thread != null)
                {
                    UIMessage.OnCancel = () =>
                    {
                        thread.Dispose();
                    };
                }

                int i = 0;
                foreach (var x in Preload())
                {
                    preloadProgress = (float)i / (float)_loadables.Count;
                    i++;

                    UIMessage.SetProgress(preloadProgress);

                    if (thread != null && thread.requestTerminate.WaitOne(0))
                    {
                        _loadables.Clear();
                        break;
                    }
                }

                if (thread != null)
                    thread.terminated.Set();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            UIMessage.Hide();
            state = State.Ready;
        }




        void WaitThreads()
        {
            if (saveToFileThread != null && saveToFileThread.threadIsAlive)
                saveToFileThread.thread.Join();
            if (loadFromFileThread != null && loadFromFileThread.threadIsAlive)
                loadFromFileThread.thread.Join();
            if (preloadThread != null && preloadThread.threadIsAlive)
                preloadThread.thread.Join();
        }
        void StopThreads()
        {
            if (saveToFileThread != null && saveToFileThread.threadIsAlive)
                saveToFileThread.Dispose();
            if (loadFromFileThread != null && loadFromFileThread.threadIsAlive)
                loadFromFileThread.Dispose();
            if (preloadThread != null && preloadThread.threadIsAlive)
                preloadThread.Dispose();
        }


        [Conditional("DEBUG_REPLAYMANAGER_DATA")]
        void LogReplayFileData()
        {

        }

        [System.NonSerialized]
        static int _indent;
        static int indent
        {
            get { return _indent; }
            set { _indent = value; }
        }
        static string indentValue
        {
            get
            {
                string value = "";
                for (int i = 0; i < indent; i++) value += "    ";

                return value;
            }
        }

        public static string prefix
        {
            get
            {
                if (PlayMode.application.isPlaying)
                {
                    if (!PlayMode.isMainThread)
                        return "R[t]";
                    else if (_instance)
                    {
                        string keyv = string.Empty;

                        if (!_instance.enabled)
                            keyv = "~";
                        else if (_instance.state == State.Recording)
                            keyv = "*";
                        else if (_instance.state == State.None)
                            keyv = "!";
                        return string.Format("R" + keyv + "[{0}]" + indentValue, _instance.tick);
                    }
                    else
                        return "R[-]";
                }
                else
                    return "R[e]";
            }
        }


        static ILogger _logger;
        public static ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    var logging = Implementator.Get<ILogging>();
                    if (logging != null)
                        _logger = logging.Get("UnityLogger", "RM");
                }
                return _logger;
            }
        }

        [Conditional("DEBUG_REPLAYMANAGER")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(prefix + " " + format, paramList);
        }
        [Conditional("DEBUG_REPLAYMANAGER")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(prefix + " " + format, paramList);
        }
        [Conditional("DEBUG_REPLAYMANAGER")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(prefix + " " + format, paramList);
        }




        static ILogger _datalogger;
        public static ILogger datalogger
        {
            get
            {
                if (_datalogger == null)
                {
                    var logging = Implementator.Get<ILogging>();
                    if (logging != null)
                        _datalogger = logging.Get("UnityLogger", "REPLAYMANAGER_UPDATE");
                }
                return _datalogger;
            }
        }

        [Conditional("DEBUG_REPLAYMANAGER_UPDATE")]
        public static void LogUpdate(string format, params object[] paramList)
        {
            datalogger.Info(prefix + " " + format, paramList);
        }
        [Conditional("DEBUG_REPLAYMANAGER_UPDATE")]
        public static void LogWarningUpdate(string format, params object[] paramList)
        {
            datalogger.Warn(prefix + " " + format, paramList);
        }

        public bool waitingForInitialization = false;
    }
}
