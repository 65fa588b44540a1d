/*
 * Tracks Unity play-mode state for the editor and the running application through two StateItem
 * objects, each raising its event only when its state actually changes. The static constructor
 * records a thread id, creates both items and sets the invariant culture on the calling thread; a
 * before-scene-load hook records the thread id again and marks the application as Playing.
 * Handlers added to PlayModeChanged go to the editor item only, so application transitions do not
 * reach them. Quit asks Unity to quit and, in the editor, also clears the editor's isPlaying flag
 * through reflection, caching the setter once it is found.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    /// <summary>
    /// 유니티의 PlayMode 상태를 다루기위한 목적의 static class <br/>
    /// 자동 초기화가 수행되니 public initialize를 하지마세요. 
    /// </summary>
    public static class PlayMode
    {
        /// <summary>
        /// Six base states, each paired with a Compiling variant; isCompiling groups the Compiling
        /// variants together.
        /// </summary>
        public enum State
        {
            Stopped,
            Playing,
            Paused,
            AboutToStop,

            AboutToPlay,
            AboutToPlayAsPaused,

            CompilingWhileStopped,
            CompilingWhilePlaying,
            CompilingWhilePaused,
            CompilingWhileAboutToStop,
            CompilingWhileAboutToPlay,
            CompilingWhileAboutToPlayAsPaused,
        }

        public class StateItem
        {
            private readonly string _name = null;
            private PlayMode.State _state = PlayMode.State.Stopped;
            /// <summary>
            /// Sets the state directly without raising StateChanged, unlike the state setter.
            /// </summary>
            public void Init(PlayMode.State initState)
            {
                _state = initState;
            }
            public PlayMode.State state {
                get
                {
                    return _state;
                }
                set
                {
                    // Assigning the current value does nothing, so handlers see only real
                    // transitions; handlers run before _state is updated, so reading state inside
                    // a handler still returns the old value.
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

            public event Action<PlayMode.State,PlayMode.State> StateChanged;
            /// <summary>
            /// Arguments are passed as (old state, new state).
            /// </summary>
            void OnStateChanged(PlayMode.State currentState, PlayMode.State changedState)
            {
                StateChanged?.Invoke(currentState, changedState);
            }

            public bool isStopped => (_state == PlayMode.State.Stopped);
            public bool isPlaying => (_state == PlayMode.State.Playing);
            public bool isPaused => (_state == PlayMode.State.Paused);
            public bool isAboutToStop => (_state == PlayMode.State.AboutToStop);
            public bool aboutToPlay => (_state == PlayMode.State.AboutToPlay);
            public bool aboutToPlayAsPaused => (_state == State.AboutToPlayAsPaused);
            /// <summary>
            /// True for any of the six Compiling states and false for every other state.
            /// </summary>
            public bool isCompiling
            {
                get
                {
                    switch (_state)
                    {
                        case PlayMode.State.CompilingWhileAboutToPlay:
                        case PlayMode.State.CompilingWhileAboutToPlayAsPaused:
                        case PlayMode.State.CompilingWhileAboutToStop:
                        case PlayMode.State.CompilingWhilePaused:
                        case PlayMode.State.CompilingWhilePlaying:
                        case PlayMode.State.CompilingWhileStopped:
                            return true;
                        default:
                            return false;
                    }
                }
            }
        }

        /// <summary>
        /// Local wall-clock milliseconds counted from year 0001, not time since startup: ticks are
        /// 100 ns, so 10,000 ticks make 1 ms, and the value jumps if the system clock changes.
        /// </summary>
        public static long elapsedMillisecond
        {
            get
            {
                return DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond;
            }
        }

        /// <summary>
        /// Cached public setter of the editor's isPlaying property; stays null until Quit finds it
        /// in the editor.
        /// </summary>
        private static MethodInfo _unityEditorApplicationSetIsPlaying = null;
        private static ZALRAZO.Core.Utils.Log.ILogger _logger;

        public static bool isEditor { get; private set; } = false;

        public static int mainThreadId { get; private set; } = -1;
        /// <summary>
        /// Always false before a thread id is recorded, because -1 matches no managed thread id.
        /// </summary>
        public static bool isMainThread => System.Threading.Thread.CurrentThread.ManagedThreadId == mainThreadId;
        
        public static StateItem editor { get;private set; }
        public static StateItem application { get; private set; }

        /// <summary>
        /// Forwards handlers to the editor item, so only editor state changes reach subscribers.
        /// </summary>
        public static event Action<State,State> PlayModeChanged
        {
            add
            {
                editor.StateChanged += value;
            }
            remove
            {
                editor.StateChanged -= value;
            }
        }
        /// <summary>
        /// Runs once, on the first access to the class, and records whatever thread made that
        /// access; Initialize records the id again before the first scene loads.
        /// </summary>
        static PlayMode()
        {
            InitMainThreadID();

            editor = new StateItem("Editor");
            application = new StateItem("Application");

            isEditor = UnityEngine.Application.isEditor;
            
            SetInvariantCulture();
        }

        /// <summary>
        /// Changes the culture of the current thread only, not the culture of other threads.
        /// </summary>
        public static void SetInvariantCulture()
        {
            if (System.Threading.Thread.CurrentThread.CurrentCulture != System.Globalization.CultureInfo.InvariantCulture)
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            }
        }

        /// <summary>
        /// Unity calls this before the first scene loads; reading application here runs the static
        /// constructor first, so the item already exists.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Initialize()
        {
            InitMainThreadID();
            if (UnityEngine.Application.isPlaying)
            {
                application.state = State.Playing;
            }
        }
        public static void InitMainThreadID()
        {
            if(mainThreadId != System.Threading.Thread.CurrentThread.ManagedThreadId)
            {
                mainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            }
        }

        /// <summary>
        /// Sets the application state to Stopped, which raises the application item's StateChanged
        /// only if the state was different.
        /// </summary>
        public static void EditorFinalize()
        {
            InitMainThreadID();
            application.state = State.Stopped;
        }

        public static void Quit()
        {
            // The lookup runs only in the editor and only while no setter is cached; if it fails,
            // it is repeated on the next Quit.
            if (isEditor && _unityEditorApplicationSetIsPlaying == null)
            {
                Type editorApp = null;

                // 1. default
                editorApp = ZALRAZO.Core.Utils.TypeCache.GetType("UnityEditor.EditorApplication");

                // Falls back to scanning assemblies whose names start with UnityEditor for a type
                // whose name contains EditorApplication and that has a public static isPlaying
                // property.
                if (editorApp == null)
                {
                    // 2. find assembly
                    var assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
                    foreach (var assembly in assemblies)
                    {
                        if (assembly.FullName.StartsWith("UnityEditor"))
                        {
                            var types = assembly.GetTypes();
                            foreach (var type in types)
                            {
                                if (type.FullName.Contains("EditorApplication") && type.GetProperty("isPlaying", BindingFlags.Static | BindingFlags.Public) != null)
                                {
                                    editorApp = type;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (editorApp != null)
                {
                    _unityEditorApplicationSetIsPlaying = editorApp.GetProperty("isPlaying", BindingFlags.Static | BindingFlags.Public).GetSetMethod();
                }
            }

            // Unity ignores Application.Quit in the editor, so the reflective call that sets
            // isPlaying to false is what ends play mode there.
            UnityEngine.Application.Quit();
            
            try
            {
                // Errors from the reflective call are logged and not rethrown, so Quit does not
                // throw from this step.
                _unityEditorApplicationSetIsPlaying?.Invoke(null, new object[] { false });
            }
            catch(System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Fetched lazily; when no ILogging implementation is available it stays null, and the
        /// lookup is tried again on the next access.
        /// </summary>
        public static ZALRAZO.Core.Utils.Log.ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    var logging = ZALRAZO.Core.Utils.Implementator.Get<ZALRAZO.Core.Utils.Log.ILogging>();
                    if (logging != null)
                        _logger = logging.Get("UnityLogger", "PLAYMODE");
                }
                return _logger;
            }
        }

        /// <summary>
        /// The compiler removes calls to this method, including evaluation of their arguments,
        /// unless DEBUG_PLAYMODE is defined where the call is made.
        /// </summary>
        [Conditional("DEBUG_PLAYMODE")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }
        [Conditional("DEBUG_PLAYMODE")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }
        [Conditional("DEBUG_PLAYMODE")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
    }
}
