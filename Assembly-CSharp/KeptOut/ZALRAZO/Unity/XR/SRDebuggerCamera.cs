/*
 * Renders the SRDebugger interface to the flat screen instead of through the headset. Start looks
 * for a root object named SRDebugger, adds a disabled orthographic camera under it that draws only
 * the UI layer, and moves every canvas already under the root to that camera. The panel and pinned
 * containers can appear later, so Update keeps checking for them and retargets their canvases when
 * they show up or their child count changes. It turns the camera on only while the panel is
 * visible or the dock console is active, copying the main camera's viewport. Without an SRDebugger
 * root the component disables itself.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class SRDebuggerCamera : MonoBehaviour
    {
        private const string PANEL_PARENT_NAME = "Panel";
        private const string PINNED_PARENT_NAME = "_S_IPinnedUIService";
        private const string CAMERA_NAME = "_S_Camera";
        private const string DOCK_CONSOLE_NAME = "SR_DockConsole";
        private Transform srDebuggerRoot;
        private Camera screenCamera;
        private Transform panel;
        private Canvas panelCanvas;
        private CanvasGroup panelCanvasGroup;
        private Transform pinned;
        private Transform console;
        /// <summary>
        /// Child count of the root when it was last checked; a change is the cue to search for the
        /// panel again.
        /// </summary>
        private int rootChildCount;
        /// <summary>
        /// Pinned child count at the last refresh; -1 forces the first refresh because a real count
        /// is never negative.
        /// </summary>
        private int pinnedChildCount;
        private const int DEFAULT_UI_LAYER = 5;

        /// <summary>
        /// Switches a canvas to screen-space-camera mode on screenCamera, logging its hierarchy
        /// path so each retargeted canvas shows up in the console.
        /// </summary>
        private void SetCanvasToScreenCamera(Canvas canvas)
        {
            Debug.Log(canvas.gameObject.Path(" ▶ "));
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = screenCamera;
            canvas.pixelPerfect = false;
        }

        private void Start()
        {
            GameObject srDebugger = GameObject.Find("SRDebugger");
            if (srDebugger != null)
            {
                srDebuggerRoot = srDebugger.transform;
                // Recorded before the camera child is added below, so the count differs by one on
                // the first Update and AssignPanelVariables searches for the panel right away.
                rootChildCount = srDebuggerRoot.transform.childCount;

                // Create SRDebugger camera
                GameObject screenCameraObject = new GameObject();
                screenCameraObject.name = CAMERA_NAME;
                screenCameraObject.transform.parent = srDebuggerRoot.transform;
                screenCameraObject.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
                screenCamera = screenCameraObject.AddComponent<Camera>();
                // Stays off until UpdateCameraState finds something to show.
                screenCamera.enabled = false;
                screenCamera.clearFlags = CameraClearFlags.Depth;
                // Layer 5 only, so the mask is 1 << 5 = 32 and objects on every other layer are
                // not drawn.
                screenCamera.cullingMask = 1 << DEFAULT_UI_LAYER;
                // Depth 200 renders after cameras with lower depth, and clearing only the depth
                // buffer keeps their image underneath.
                screenCamera.depth = 200;
                screenCamera.orthographic = true;
                // Near and far planes enclose only the one unit between 99.5 and 100.5 from the
                // camera.
                screenCamera.nearClipPlane = 99.5f;
                screenCamera.farClipPlane = 100.5f;
                // None keeps this camera off the headset eyes so it draws to the desktop display.
                screenCamera.stereoTargetEye = StereoTargetEyeMask.None;

                // Set all SRDebugger edit mode canvases to the screen camera.
                Canvas[] canvases = srDebuggerRoot.GetComponentsInChildren<Canvas>();
                foreach (Canvas canvas in canvases)
                {
                    SetCanvasToScreenCamera(canvas);
                }
            }
            else
            {
                enabled = false; // Disables script if SRDebugger is not present.
            }
        }

        private void Update()
        {
            if (srDebuggerRoot != null)
            {
                AssignPanelVariables();
                AssignPinnedVariables();
                UpdateCameraState();

                if (screenCamera.enabled && CollaborativeUser.instance != null)
                {
                    // Sets screen camera viewport to match the user main camera.
                    screenCamera.rect = CollaborativeUser.instance.mainCamera.rect;
                }
            }
        }

        private void AssignPanelVariables()
        {
            // Searches only while no panel is known and the root's child count has moved. If the
            // panel is not there yet, rootChildCount is left as it was, so the search repeats each
            // frame until the panel appears.
            if (panel == null && srDebuggerRoot.childCount != rootChildCount)
            {
                panel = srDebuggerRoot.Find(PANEL_PARENT_NAME);
                if (panel)
                {
                    rootChildCount = srDebuggerRoot.childCount;
                    Canvas[] panelCanvases = panel.GetComponentsInChildren<Canvas>();
                    // GetComponentsInChildren returns the panel's own canvas before its
                    // descendants, so the first canvas taken is the outermost one; all of them are
                    // retargeted.
                    foreach (Canvas c in panelCanvases)
                    {
                        if (panelCanvas == null)
                        {
                            panelCanvas = c; // Assign top level panel canvas
                        }
                        SetCanvasToScreenCamera(c);
                    }

                    // The alpha of this canvas group is what UpdateCameraState reads to tell
                    // whether the panel is shown.
                    panelCanvasGroup = panelCanvas.GetComponent<CanvasGroup>();
                }
            }
        }

        private void AssignPinnedVariables()
        {
            if (pinned == null)
            {
                pinned = srDebuggerRoot.Find(PINNED_PARENT_NAME);
                if (pinned)
                    pinnedChildCount = -1;
            }

            // Each change in the pinned child count reapplies the screen camera to every pinned
            // canvas, including new ones, and looks again for the dock console.
            if (pinned && pinned.childCount != pinnedChildCount)
            {
                pinnedChildCount = pinned.childCount;

                // Set all pinned canvases to the screen camera.
                Canvas[] pinnedCanvases = pinned.GetComponentsInChildren<Canvas>();
                foreach (Canvas pinnedCanvas in pinnedCanvases)
                {
                    SetCanvasToScreenCamera(pinnedCanvas);
                }

                // Find DOCK_CONSOLE.
                Transform[] pinnedTransforms = pinned.GetComponentsInChildren<Transform>();
                foreach (Transform pinnedObject in pinnedTransforms)
                {
                    if (pinnedObject.name == DOCK_CONSOLE_NAME)
                    {
                        console = pinnedObject;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The camera is wanted while the panel's alpha is above zero or the dock console is active
        /// in the hierarchy; enabled is written only when it differs.
        /// </summary>
        private void UpdateCameraState()
        {
            bool showScreenCamera = false;
            if (panelCanvasGroup && panelCanvasGroup.alpha > 0)
            {
                showScreenCamera = true;
            }
            else if (console && console.gameObject.activeInHierarchy)
            {
                showScreenCamera = true;
            }

            if (screenCamera.enabled != showScreenCamera)
            {
                screenCamera.enabled = showScreenCamera;
            }
        }
    }
}
