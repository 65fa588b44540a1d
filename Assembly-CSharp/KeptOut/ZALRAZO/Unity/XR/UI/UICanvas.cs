/*
 * Sizes and scales a world-space canvas so that it fills an orthographic camera's view at the
 * current screen or game-view size. In play mode it also adds the right-hand device of a newly
 * active collaborative user to the interactive canvas's forbidden devices. Components are looked
 * up lazily from the serialized UI transform and then cached. In a player build LateUpdate drives
 * the resize; in the editor OnRenderObject does it after a settle delay, and LateUpdate runs only
 * one extra pass after each OnValidate. Resizing waits until Start has run and the component is
 * enabled, unless F5 forces it.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZALRAZO.Unity.EventSystems;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Utils.Log;
using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Unity.XR.UI
{

    [ExecuteInEditMode]
    public class UICanvas : MonoBehaviour
    {
        /// <summary>
        /// Seconds the editor game-view size must stay unchanged before the canvas is resized to
        /// it, so dragging the window does not resize the canvas at every intermediate size.
        /// </summary>
        public float editorResizeDelay = 0.2f;
        /// <summary>
        /// Starts true, so the first editor LateUpdate does one pass with resetIfInactive;
        /// OnValidate sets it again after each inspector change.
        /// </summary>
        private bool asyncValidate = true;

        public enum CanvasType
        {
            classic = 0,
            flatAndroid = 1,
            vrAndroid = 2
        }

        [SerializeField]
        private UICanvas.CanvasType _canvasType;
        public UICanvas.CanvasType canvasType { get { return this._canvasType; } }

        [SerializeField]
        [Required]
        private Transform _uiTransform;

        [SerializeField]
        [Optional]
        protected Camera _renderCamera;
        public Camera renderCamera { get { return this._renderCamera; } }

        [SerializeField]
        [Optional]
        protected Camera _eventCamera;
        public Camera eventCamera { get { return this._eventCamera; } }

        /// <summary>
        /// Not serialized, so the cache is rebuilt after each reload rather than saved with the
        /// scene.
        /// </summary>
        [NonSerialized]
        private RectTransform _rectTransform;
        /// <summary>
        /// Looked up from _uiTransform on first access and cached; while the component is missing
        /// or _uiTransform is unset, this returns null and the lookup is retried on the next
        /// access. The other component properties below follow the same pattern.
        /// </summary>
        public RectTransform rectTransform
        {
            get
            {
                if (this._rectTransform == null && this._uiTransform != null)
                {
                    this._rectTransform = this._uiTransform.GetComponent<RectTransform>();
                }
                return this._rectTransform;
            }
        }

        [NonSerialized]
        private Canvas _canvas;
        public Canvas canvas
        {
            get
            {
                if (this._canvas == null && this._uiTransform != null)
                {
                    this._canvas = this._uiTransform.GetComponent<Canvas>();
                }
                return this._canvas;
            }
        }

        [NonSerialized]
        private InteractiveCanvas _interactiveCanvas;
        public InteractiveCanvas interactiveCanvas
        {
            get
            {
                if (this._interactiveCanvas == null && this._uiTransform != null)
                {
                    this._interactiveCanvas = this._uiTransform.GetComponent<InteractiveCanvas>();
                }
                return this._interactiveCanvas;
            }
        }

        [NonSerialized]
        private GraphicRaycaster _graphicRaycaster;
        public GraphicRaycaster graphicRaycaster
        {
            get
            {
                if (this._graphicRaycaster == null && this._uiTransform != null)
                {
                    this._graphicRaycaster = this._uiTransform.GetComponent<GraphicRaycaster>();
                }
                return this._graphicRaycaster;
            }
        }

        [NonSerialized]
        private WorldRaycaster _worldRaycaster;
        public GraphicRaycaster worldRaycaster
        {
            get
            {
                if (this._worldRaycaster == null && this._uiTransform != null)
                {
                    this._worldRaycaster = this._uiTransform.GetComponent<WorldRaycaster>();
                }
                return this._worldRaycaster;
            }
        }

        /// <summary>
        /// Both flags gate UpdateTransform: no resize happens before Start or while disabled,
        /// except when F5 forces one.
        /// </summary>
        private bool isStarted;
        private bool isEnabled;

        private void OnEnable()
        {
            // Reading the property fills the RectTransform cache as soon as the component is
            // enabled.
            _ = this.rectTransform;
            this.isEnabled = true;
        }

        private void OnDisable()
        {
            this.isEnabled = false;
        }

        /// <summary>
        /// Last size seen by UpdateScreenSize; it starts at 0x0, so the first call with a real size
        /// reports a change.
        /// </summary>
        private int _screenWidth;
        private int _screenHeight;
        /// <summary>
        /// These two fields debounce editor resizes: the time is nonzero while a new size waits for
        /// the delay to pass, and is set back to 0 once that size is applied.
        /// </summary>
        private Vector2 previousScreenSize;
        private double previousScreenSizeSetTime;

        private void Start ()
        {
            this.isStarted = true;
            // Subscribes only in play mode and only if the notify manager already exists;
            // OnDestroy unsubscribes under the same conditions, plus a check that the instance is
            // still alive.
            if (PlayMode.application.isPlaying && NotifyManager.isInstantiated)
            {
                NotifyManager.instance.OnMessage += this.OnMessage;
            }
        }

        private void OnDestroy()
        {
            if (PlayMode.application.isPlaying && NotifyManager.isInstantiated && NotifyManager.instance)
            {
                NotifyManager.instance.OnMessage -= this.OnMessage;
            }
        }

        //--- When ui focus is switched temporary to another canvas,
        //    we need to be sur the current used ui pointer (mouse/gaze) is disabled

        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            // Reacts only when the message is "user_change", the sender is a CollaborativeUser and
            // the first parameter, which must be a bool for the cast to succeed, is true.
            if (message == "user_change" && sender is IUser && (bool)parameters[0] && sender is CollaborativeUser)
            {
                // The device is read from the notify manager's collaborative user, not from the
                // sender.
                IUserDevice controller = NotifyManager.instance.collaborativeUser.GetDevice(Side.Right);

                if (controller != null)
                {
                    this.interactiveCanvas.forbiddenDevices.Add(controller);
                }
            }
        }

        private void LateUpdate ()
        {
            // In a player build the canvas is checked every frame with no delay.
            if (!PlayMode.isEditor)
            {
                this.UpdateTransform(delay: 0f, resetIfInactive: false);
            }
            else
            {
                // In the editor this runs once per validation and is the only pass that may reset
                // size and scale while the prefab stage is open.
                if (this.asyncValidate)
                {
                    this.asyncValidate = false;
                    this.UpdateTransform(delay: 0f, resetIfInactive: true);
                }
            }
        }

        //--- In editor, this is usefull as LateUpdate is not called when a game window is resized

        private void OnRenderObject()
        {
            // Goes through the debounce in UpdateTransform using editorResizeDelay.
            if (PlayMode.isEditor)
            {
                this.UpdateTransform(delay: this.editorResizeDelay, resetIfInactive: false);
            }
        }

        private void OnValidate()
        {
            this.asyncValidate = true;
        }

        /// <summary>
        /// Reads the game-view size in the editor or the screen size otherwise, stores it, and
        /// returns true only when it differs from the stored size.
        /// </summary>
        private bool UpdateScreenSize()
        {
            bool screenSizeChanged = false;

            int screenWidth;
            int screenHeight;

            if (PlayMode.isEditor)
            {
                Vector2 gameViewSize = EditorUtils.GetMainGameViewSize();
                screenWidth = Mathf.RoundToInt(gameViewSize.x);
                screenHeight = Mathf.RoundToInt(gameViewSize.y);
            }
            else
            {
                screenWidth = Screen.width;
                screenHeight = Screen.height;
            }

            if (this._screenWidth != screenWidth || this._screenHeight != screenHeight)
            {
                this._screenWidth = screenWidth;
                this._screenHeight = screenHeight;
                screenSizeChanged = true;
            }

            return screenSizeChanged;
        }

        private double timeSinceStartup
        {
            get
            {
                // Uses the realtime clock in play mode and the editor's clock otherwise, so the
                // debounce also works when the game is not playing.
                return (Application.isPlaying ? Time.realtimeSinceStartup : EditorUtils.timeSinceStartup);
            }
        }

        /// <summary>
        /// Only world-space canvases are resized. Outside the prefab stage the rect takes the
        /// screen size in pixels; while the prefab stage is open it can only be reset.
        /// </summary>
        protected virtual void UpdateTransform(float delay = 0,  bool resetIfInactive = false)
        {
            if (this.rectTransform != null)
            {
                if (!EditorUtils.prefabStageActive)
                {
                    if (this.canvas != null && this.canvas.renderMode == RenderMode.WorldSpace)
                    {
                        bool forceUpdate = Input.GetKeyDown(KeyCode.F5);

                        // A previousScreenSizeSetTime above zero keeps re-entering here on frames
                        // where the size no longer changes, so a pending editor resize is applied
                        // once its delay has passed.
                        if ((this.isStarted && this.isEnabled && (this.UpdateScreenSize() || this.previousScreenSizeSetTime > 0)) || forceUpdate)
                        {
                            Vector2 screenSize = new Vector2(this._screenWidth, this._screenHeight);

                            //--- avoid resizing to intermediate screen sizes

                            if (Application.isEditor && Math3d.V2Equal(screenSize, this.previousScreenSize) == false)
                            {
                                this.previousScreenSize = screenSize;
                                this.previousScreenSizeSetTime = this.timeSinceStartup;
                            }
                            // In the editor each new size restarts the timer: with a delay of 0.2
                            // and a size last changed at t = 10.0, the resize happens on the first
                            // call after t = 10.2. In a player the resize happens at once.
                            if (!Application.isEditor || this.timeSinceStartup - this.previousScreenSizeSetTime > delay)
                            {
                                this.previousScreenSizeSetTime = 0;

                                // Skipped for a 0x0 size, which is what the stored size remains
                                // until a real size is read.
                                if (screenSize != Vector2.zero)
                                {
                                    // Values are written only when they differ by Math3d's
                                    // comparison, so the transform is not touched on frames where
                                    // nothing changed.
                                    if (!Math3d.V2Equal(this.rectTransform.sizeDelta, screenSize))
                                    {
                                        this.rectTransform.sizeDelta = screenSize;
                                    }
                                    
                                    // Maps pixels to world units so the canvas height equals the
                                    // camera's view height: with orthographic size 5 and a height
                                    // of 1080, scale is 5 / 540 ≈ 0.00926, and 1080 px then span
                                    // 10 units, twice the orthographic size.
                                    Vector3 localScale = ((Vector3.one * this.canvas.worldCamera.orthographicSize) / ((float)this._screenHeight / 2));
                                    if (!Math3d.V3Equal(this.rectTransform.localScale, localScale))
                                    {
                                        this.rectTransform.localScale = localScale;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Puts the rect back to zero size and unit scale; this happens only on the
                    // one-shot editor pass after OnValidate.
                    if (resetIfInactive)
                    {
                        bool updated = false;
                        if (!Math3d.V2Equal(this.rectTransform.sizeDelta, Vector2.zero))
                        {
                            this.rectTransform.sizeDelta = Vector2.zero;
                            updated = true;
                        }
                        if (!Math3d.V3Equal(this.rectTransform.localScale, Vector3.one))
                        {
                            this.rectTransform.localScale = Vector3.one;
                            updated = true;
                        }
                    }
                }
            }
        }

        //--- Log

        private static ILogger _logger = null;
        /// <summary>
        /// Resolved on first use through Implementator.Get; if no ILogging is registered, it stays
        /// null and is looked up again on the next access.
        /// </summary>
        public static ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    var logging = Utils.Implementator.Get<ILogging>();
                    if (logging != null)
                    {
                        _logger = logging.Get("UnityLogger", "UI_CANVAS");
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// When DEBUG_UI_CANVAS is not defined, calls to these three methods, including the
        /// evaluation of their arguments, are removed at compile time.
        /// </summary>
        [Conditional("DEBUG_UI_CANVAS")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_UI_CANVAS")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [Conditional("DEBUG_UI_CANVAS")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
    }
}
