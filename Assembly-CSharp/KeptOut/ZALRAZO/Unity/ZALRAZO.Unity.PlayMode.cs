/*
 * Tracks editor and application play state as two named StateItem holders, records the main
 * thread's managed id, and offers a quit routine and conditional debug logging. The static
 * constructor builds both holders, captures the thread id and forces the invariant culture on the
 * first thread that touches the class; Initialize runs again before the first scene loads to
 * re-record the thread and mark the application as Playing. PlayModeChanged subscribers are
 * attached to the editor holder only, so application changes reach only handlers added to
 * application.StateChanged directly.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;

using UnityEngine;

using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;

using Object = UnityEngine.Object;
using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Unity
{
    public static class PlayMode
    {
        public enum State
        {
            Stopped,
            Playing,
            Paused,
            AboutToStop,
            AboutToPlay,
            AboutToPlayAsPaused,

            /// <summary>
            /// Each of the six base states above has a Compiling counterpart here, and
            /// StateItem.isCompiling is true for any of these six values.
            /// </summary>
            CompilingWhileStopped,
            CompilingWhilePlaying,
            CompilingWhilePaused,
            CompilingWhileAboutToStop,
            CompilingWhileAboutToPlay,
            CompilingWhileAboutToPlayAsPaused,
        }

        /// <summary>
        /// Holds one State value and raises StateChanged only when an assignment actually changes
        /// it.
        /// </summary>
        public class StateItem
        {
            public event Action<State, State> StateChanged;

            string _name;

            State _state;
            /// <summary>
            /// Sets the state without raising StateChanged, even if the value differs.
            /// </summary>
            public void Init(State initState)
            {
                _state = initState;
            }

            public State state
            {
                get
                {
                    return _state;
                }
                set
                {
                    // The event fires before _state is updated, so a handler that reads state
                    // still sees the old value; assigning the same value raises nothing.
                    if (_state != value)
                    {
                        OnStateChanged(_state, value);
                        _state = value;
                    }
                }
            }

            public StateItem(string name)
            {
                _name = name;
            }

            void OnStateChanged(State currentState, State changedState)
            {
                if (StateChanged !=null)
                    StateChanged(currentState, changedState);
            }

            public bool isStopped
            {
                get { return _state == State.Stopped; }
            }

            public bool isPlaying
            {
                get { return _state == State.Playing; }
            }

            public bool isPaused
            {
                get { return _state == State.Paused; }
            }

            public bool isAboutToStop
            {
                get { return _state == State.AboutToStop; }
            }

            public bool AboutToPlay
            {
                get { return _state == State.AboutToPlay; }
            }

            public bool AboutToPlayAsPaused
            {
                get { return _state == State.AboutToPlayAsPaused; }
            }

            public bool isCompiling
            {
                get
                {
                    // Each of the six Compiling values is listed, so a new Compiling member must
                    // be added here too.
                    return _state == State.CompilingWhileAboutToPlay || _state == State.CompilingWhileAboutToPlayAsPaused
                        || _state == State.CompilingWhileAboutToStop || _state == State.CompilingWhilePaused
                        || _state == State.CompilingWhilePlaying || _state == State.CompilingWhileStopped;
                }
            }
        }

        [NonSerialized] static bool _isEditor;
        
        [NonSerialized] static int _mainThreadId;

        [NonSerialized] static StateItem _editor;

        [NonSerialized] static StateItem _application;

        public static long elapsedMillisecond
        {
            get
            {
                // Uses local wall-clock time, so the value can jump when the system clock or time
                // zone changes; for example 638,000,000,000,000,000 ticks divided by 10,000 gives
                // 63,800,000,000,000 ms.
                return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;             
            }
        }

        public static bool isEditor
        {
            get { return _isEditor; }
        }

        public static int mainThreadId
        {
            get { return _mainThreadId; }
        }

        public static bool isMainThread
        {
            // Compares against the id stored by the last InitMainThreadID call, which runs on
            // first use of the class and again before scene load.
            get { return Thread.CurrentThread.ManagedThreadId == _mainThreadId; }
        }

        static MethodInfo unityEditorApplicationSetIsPlaying;

        public static StateItem editor { get { return _editor; } }

        public static StateItem application { get { return _application; } }

        /// <summary>
        /// Touching this event triggers the static constructor first, so _editor exists before a
        /// handler is added.
        /// </summary>
        public static event Action<State, State> PlayModeChanged
        { 
            add 
            {
                _editor.StateChanged += value;
            }
            remove
            {
                _editor.StateChanged -= value;
            }
        }

        static PlayMode()
        {
            InitMainThreadID();

            _editor = new StateItem("Editor");
            _application = new StateItem("Application");

            _isEditor = Application.isEditor;

            // Culture is per thread, so only the thread that runs the static constructor is
            // switched; other threads must call SetInvariantCulture themselves.
            SetInvariantCulture();
        }

        public static void SetInvariantCulture()
        {
            if (Thread.CurrentThread.CurrentCulture != CultureInfo.InvariantCulture)
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Runs on Unity's main thread before the first scene loads, correcting the id if the
        /// static constructor ran on another thread.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Initialize()
        {
            InitMainThreadID();

            if(Application.isPlaying)
            {
                // Goes through the setter, so application.StateChanged fires if the previous state
                // was anything other than Playing.
                _application.state = State.Playing;
            }
        }

        public static void InitMainThreadID()
        {            
            if (_mainThreadId != Thread.CurrentThread.ManagedThreadId)
            {
                _mainThreadId = Thread.CurrentThread.ManagedThreadId;
            }
        }

        /// <summary>
        /// Re-records the thread id, then sets the application to Stopped through the setter,
        /// raising StateChanged when it was not already Stopped.
        /// </summary>
        public static void EditorFinalize()
        {
            InitMainThreadID();
            application.state = State.Stopped;
        }

        public static void Quit()
        {
            // The reflection lookup runs only in the editor and only while no setter is cached, so
            // a successful search happens once per domain load.
            if (isEditor && unityEditorApplicationSetIsPlaying == null)
            {
                foreach(var item in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (item.FullName.StartsWith("UnityEditor"))
                    {
                        foreach(var subItem in item.GetTypes())
                        {
                            // Any type whose name contains EditorApplication matches, and
                            // GetProperty returns null when it lacks a public static isPlaying, so
                            // the chained GetSetMethod is skipped for such a type.
                            if(subItem.FullName.Contains("EditorApplication"))
                            {
                                unityEditorApplicationSetIsPlaying = subItem.GetProperty("isPlaying", BindingFlags.Static | BindingFlags.Public)
                                                               ?.GetSetMethod();

                                if (unityEditorApplicationSetIsPlaying != null)
                                    break;
                            }
                        }
                    }
                }                      
            }

            // Called first for players; in the editor Application.Quit is ignored, so play mode is
            // ended by the reflected isPlaying setter below.
            Application.Quit();
                        
            try
            {
                // Outside the editor the cached setter stays null and this call is skipped;
                // exceptions from the setter are logged rather than propagated.
                unityEditorApplicationSetIsPlaying?.Invoke(null, new object[] { false });
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        static ILogger _logger;

        public static ILogger logger
        {
            get
            {
                // The logger is fetched lazily; if no ILogging implementation is registered, null
                // is returned and the lookup is retried on the next access.
                if(_logger == null)
                {
                    ILogging logging = Implementator.Get<ILogging>();

                    if (logging != null)
                    {
                        _logger = logging.Get("UnityLogger", "PLAYMODE");
                    }
                }

                return _logger;
            }
        }

        /// <summary>
        /// Calls to these methods are removed at compile time unless DEBUG_PLAYMODE is defined, and
        /// when they are kept an ILogging implementation must be available because logger is
        /// dereferenced directly.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_PLAYMODE")]
        public static void Log(string format, params object[] paramList)
        {        
            logger.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_PLAYMODE")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_PLAYMODE")]
        public static void LogError(string format, params object[] paramList)
        {           
            logger.Error(format, paramList);
        }
    }
}
