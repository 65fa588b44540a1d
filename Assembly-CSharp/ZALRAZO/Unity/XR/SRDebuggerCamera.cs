/*
 * Makes the SRDebugger overlay visible by rendering its canvases through its own orthographic
 * camera that draws only the UI layer. Start creates that camera under the "SRDebugger" root and
 * switches the existing canvases to screen-space-camera mode. Update polls for the panel and
 * pinned children that appear later, converts them, and turns the camera on only while debugger UI
 * is showing. Without an SRDebugger object, the component disables itself.
 */
namespace ZALRAZO.Unity.XR {
    using ZALRAZO.Core.Unity.Extensions;
    using UnityEngine;

    public class SRDebuggerCamera : MonoBehaviour {
        const string     PANEL_PARENT_NAME = "Panel";
        const string     PINNED_PARENT_NAME = "_S_IPinnedUIService";
        const string     CAMERA_NAME = "_S_Camera";
        const string     DOCK_CONSOLE_NAME = "SR_DockConsole";

        Transform        srDebuggerRoot = null;
        Camera           screenCamera = null;
        Transform        panel = null;
        Canvas           panelCanvas = null;
        CanvasGroup      panelCanvasGroup = null;
        Transform        pinned = null;
        Transform        console = null;
        /// <summary>
        /// Root child count at the last successful panel lookup; Find runs again only when the
        /// count differs.
        /// </summary>
        int              rootChildCount = 0;
        /// <summary>
        /// -1 can never equal a real child count, so the first check after the pinned parent is
        /// found always processes it.
        /// </summary>
        int              pinnedChildCount = 0;
        /// <summary>
        /// Unity's built-in UI layer; the culling mask 1 &lt;&lt; 5 = 32 keeps only that layer.
        /// </summary>
        const int        DEFAULT_UI_LAYER = 5;

        void SetCanvasToScreenCamera(Canvas canvas) {
            Debug.Log(canvas.gameObject.Path(" ▶ "));
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = this.screenCamera;
            canvas.pixelPerfect = false;
        }

        void Start() {
            var srDebuggerGameObject = GameObject.Find("SRDebugger");
            if (srDebuggerGameObject != null) {
                srDebuggerRoot = srDebuggerGameObject.transform;
                rootChildCount = srDebuggerRoot.transform.childCount;

                var srDebuggerCameraGameObject = new GameObject();
                srDebuggerCameraGameObject.name = CAMERA_NAME;
                srDebuggerCameraGameObject.transform.parent = srDebuggerRoot.transform;
                srDebuggerCameraGameObject.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);

                screenCamera = srDebuggerCameraGameObject.AddComponent<Camera>();
                screenCamera.enabled = false;
                // Clearing nothing draws the UI over what lower-depth cameras rendered; depth 200
                // makes it render after them.
                screenCamera.clearFlags = CameraClearFlags.Nothing;
                screenCamera.cullingMask = 1 << DEFAULT_UI_LAYER;
                screenCamera.depth = 200;
                screenCamera.orthographic = true;
                // The 99.5 to 100.5 slab brackets a distance of 100, the default plane distance of
                // a screen-space-camera canvas, because no plane distance is set here.
                screenCamera.nearClipPlane = 99.5f;
                screenCamera.farClipPlane = 100.5f;
                screenCamera.stereoTargetEye = StereoTargetEyeMask.None;

                // Setting canvas in right mode
                var canvasList = srDebuggerRoot.GetComponentsInChildren<Canvas>();
                foreach (var canvas in canvasList) {
                    SetCanvasToScreenCamera(canvas);
                }
            } else {
                enabled = false;
            }
        }

        void Update() {
            if (srDebuggerRoot != null) {
                AssignPanelVariables();
                AssignPinnedVariables();

                UpdateCameraState();
                // Copies the main camera's viewport rect on each frame the overlay is shown, so it
                // covers the same screen area.
                if (screenCamera.enabled && CollaborativeUser.instance != null) {
                    screenCamera.rect = CollaborativeUser.instance.mainCamera.rect;
                }
            }
        }

        void AssignPanelVariables() {
            // Setting up SRDebugger panel
            if (panel == null && srDebuggerRoot.childCount != rootChildCount) {
                panel = srDebuggerRoot.Find(PANEL_PARENT_NAME);
                if (panel) {
                    rootChildCount = srDebuggerRoot.childCount;
                    var panelCanvasList = panel.GetComponentsInChildren<Canvas>();
                    foreach (var panelCanvas in panelCanvasList) {
                        // The first canvas in GetComponentsInChildren order is kept; its
                        // CanvasGroup, read below through the field, decides panel visibility.
                        if (this.panelCanvas == null) {
                            this.panelCanvas = panelCanvas;
                        }
                        SetCanvasToScreenCamera(panelCanvas);
                    }
                    panelCanvasGroup = panelCanvas.GetComponent<CanvasGroup>();
                }
            }
        }

        void AssignPinnedVariables() {
            // Setting up pinned console
            if (pinned == null) {
                pinned = srDebuggerRoot.Find(PINNED_PARENT_NAME);
                if (pinned) {
                    pinnedChildCount = -1;
                }
            }
            // Any change in pinned children re-converts all their canvases and searches every
            // descendant, the parent included, for the dock console by name.
            if (pinned && pinned.childCount != pinnedChildCount) {
                pinnedChildCount = pinned.childCount;   
                // Settings canvas in right mode
                var canvasList = pinned.GetComponentsInChildren<Canvas>();
                foreach (var canvas in canvasList) {
                    SetCanvasToScreenCamera(canvas);
                }

                // Finding DockConsole object
                var consoleList = pinned.GetComponentsInChildren<Transform>();
                foreach (var consoleTransform in consoleList) {
                    if (consoleTransform.name == DOCK_CONSOLE_NAME) {
                        console = consoleTransform;
                        break;
                    }
                }
            }
        }

        void UpdateCameraState() {
            var shouldBeActivated = false;
            // A visible panel (alpha above 0) wins; otherwise the camera stays on only while the
            // dock console is active in the hierarchy.
            if (panelCanvasGroup && panelCanvasGroup.alpha > 0f) {
                shouldBeActivated = true;
            } else if (console && console.gameObject.activeInHierarchy) {
                shouldBeActivated = true;
            }
            if (screenCamera.enabled != shouldBeActivated) {
                screenCamera.enabled = shouldBeActivated;
            }
        }
    }
}
