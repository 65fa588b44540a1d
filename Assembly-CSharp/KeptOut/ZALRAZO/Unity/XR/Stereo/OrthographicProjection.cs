/*
 * Keeps a camera in perspective mode but renders it with an orthographic projection. Each
 * LateUpdate, it writes an orthographic matrix either into projectionMatrix or into both stereo
 * eye matrices. Enabling the component sets active, which captures the camera and its orthographic
 * flag. Disabling it resets the camera's projection and restores that flag. A debug GUI can toggle
 * activation, edit the 16 matrix entries, lock the matrix, switch stereo support and change the
 * orthographic size.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR.Stereo
{
    [AddComponentMenu("ZALRAZO/XR/Stereo/Orthographic Projection")]
    public class OrthographicProjection : MonoBehaviour
    {
        private bool _active = false;

        /// <summary>
        /// Runs UpdateActive only when the value really changes, so repeated assignments do not
        /// capture or reset the camera again.
        /// </summary>
        public bool active { get { return _active; } set { if (_active != value) { _active = value; UpdateActive(_active); } } }

        public bool stereoSupport = true;

        /// <summary>
        /// The matrix applied each LateUpdate; while unlocked, it is rebuilt from the camera every
        /// frame.
        /// </summary>
        public Matrix4x4 matrix = new Matrix4x4();
        public bool locked = false;

        public bool debug = false;
        private bool showGui = true;

        private Camera cam;
        /// <summary>
        /// Orthographic flag saved on activation and written back on deactivation.
        /// </summary>
        private bool wasOrthographic;

        #region Methods

        private void UpdateActive(bool value)
        {
            if (value)
            {
                cam = GetComponent<Camera>();
                // Seeds matrix with the current projection so the debug sliders start from the
                // camera's existing values.
                matrix = cam.projectionMatrix;

                wasOrthographic = cam.orthographic;
                // The camera is switched to perspective here, while its orthographicSize is still
                // read in LateUpdate to size the custom matrix.
                cam.orthographic = false;
            }
            else
            {
                if (cam)
                {
                    ResetMatrix(cam);
                    cam.orthographic = wasOrthographic;

                    // Clearing cam stops LateUpdate from overriding the projection.
                    cam = null;
                }
            }
        }

        private void ResetMatrix(Camera camera)
        {
            if (camera)
            {
                // Uses the current stereoSupport, so the reset type follows the same choice
                // LateUpdate made.
                if (stereoSupport && camera.stereoEnabled)
                {
                    camera.ResetStereoProjectionMatrices();
                }
                else
                {
                    camera.ResetProjectionMatrix();
                }
            }
        }

        #endregion

        private void OnEnable()
        {
            active = true;
        }

        private void OnDisable()
        {
            active = false;
        }

        private void OnGUI()
        {
            if (debug)
            {
                var vw = Screen.width;
                var vh = Screen.height;

                // Area size comes from the parent UI root's screen when one exists, otherwise from
                // the window; the area is inset by 40 pixels on every side.
                var parent = GetComponentInParent<UI.UIRoot>();
                if (parent != null && parent.screen != null)
                {
                    vw = Mathf.FloorToInt(parent.screen.GetScreenWidth(false));
                    vh = Mathf.FloorToInt(parent.screen.GetScreenHeight(false));
                }

                GUILayout.BeginArea(new Rect(40, 40, vw - 80, vh - 80));
                {
                    GUILayout.BeginHorizontal();
                    {
                        GUILayout.Label("Show GUI");
                        // Each pair shows just the button that flips the flag to its other state.
                        if (!showGui && GUILayout.Button("On", GUILayout.MaxWidth(150))) showGui = true;
                        if (showGui && GUILayout.Button("Off", GUILayout.MaxWidth(150))) showGui = false;
                    }
                    GUILayout.EndHorizontal();

                    if (showGui)
                    {
                        GUILayout.BeginHorizontal();
                        {
                            GUILayout.Label("Active");
                            if (!active && GUILayout.Button("On", GUILayout.MaxWidth(150))) active = true;
                            if (active && GUILayout.Button("Off", GUILayout.MaxWidth(150))) active = false;
                        }
                        GUILayout.EndHorizontal();

                        if (active)
                        {

                            // Sliders span -3 to 3. Unless locking is on, LateUpdate rebuilds
                            // matrix before the next frame and overwrites these edits, so they
                            // take effect only while locked.
                            matrix.m00 = GUILayout.HorizontalSlider(matrix.m00, -3, 3, GUILayout.MaxWidth(450));
                            matrix.m01 = GUILayout.HorizontalSlider(matrix.m01, -3, 3, GUILayout.MaxWidth(450));
                            matrix.m02 = GUILayout.HorizontalSlider(matrix.m02, -3, 3, GUILayout.MaxWidth(450));
                            matrix.m03 = GUILayout.HorizontalSlider(matrix.m03, -3, 3, GUILayout.MaxWidth(450));

                            matrix.m10 = GUILayout.HorizontalSlider(matrix.m10, -3, 3, GUILayout.MaxWidth(450));
                            matrix.m11 = GUILayout.HorizontalSlider(matrix.m11, -3, 3, GUILayout.MaxWidth(450));
                            matrix.m12 = GUILayout.HorizontalSlider(matrix.m12, -3, 3, GUILayout.MaxWidth(450));
                            matrix.m13 = GUILayout.HorizontalSlider(matrix.m13, -3, 3, GUILayout.MaxWidth(450));

                            matrix.m20 = GUILayout.HorizontalSlider(matrix.m20, -3, 3, GUILayout.MaxWidth(450));
                            matrix.m21 = GUILayout.HorizontalSlider(matrix.m21, -3, 3, GUILayout.MaxWidth(450));
                            matrix.m22 = GUILayout.HorizontalSlider(matrix.m22, -3, 3, GUILayout.MaxWidth(450));
                            matrix.m23 = GUILayout.HorizontalSlider(matrix.m23, -3, 3, GUILayout.MaxWidth(450));

                            matrix.m30 = GUILayout.HorizontalSlider(matrix.m30, -3, 3, GUILayout.MaxWidth(450));
                            matrix.m31 = GUILayout.HorizontalSlider(matrix.m31, -3, 3, GUILayout.MaxWidth(450));
                            matrix.m32 = GUILayout.HorizontalSlider(matrix.m32, -3, 3, GUILayout.MaxWidth(450));
                            matrix.m33 = GUILayout.HorizontalSlider(matrix.m33, -3, 3, GUILayout.MaxWidth(450));

                            GUILayout.BeginHorizontal();
                            {
                                GUILayout.Label("Matrix locking");
                                if (!locked && GUILayout.Button("On", GUILayout.MaxWidth(150))) locked = true;
                                if (locked && GUILayout.Button("Off", GUILayout.MaxWidth(150))) locked = false;
                            }
                            GUILayout.EndHorizontal();
                        }
                        else
                        {
                            // Stereo support can be switched only while inactive, so ResetMatrix
                            // and LateUpdate agree on the mode for a whole activation.
                            GUILayout.BeginHorizontal();
                            {
                                GUILayout.Label("Stereo support");
                                if (!stereoSupport && GUILayout.Button("On", GUILayout.MaxWidth(150))) stereoSupport = true;
                                if (stereoSupport && GUILayout.Button("Off", GUILayout.MaxWidth(150))) stereoSupport = false;
                            }
                            GUILayout.EndHorizontal();
                        }

                        GUILayout.BeginHorizontal();
                        {
                            var camera = GetComponent<Camera>();

                            GUILayout.Label(string.Format("Orthographic size = {0:0.00}", camera.orthographicSize));

                            // Slider range 0 to 5. With active set and the matrix unlocked, the
                            // new size feeds the next LateUpdate matrix.
                            camera.orthographicSize = GUILayout.HorizontalSlider(camera.orthographicSize, 0, 5, GUILayout.MaxWidth(450));
                        }
                        GUILayout.EndHorizontal();
                    }
                }
                GUILayout.EndArea();
            }
        }

        private void LateUpdate()
        {
            if (cam)
            {
                // Half extents of the view volume; for example, size 2 and aspect 1.5 give x from
                // -3 to 3 and y from -2 to 2.
                float width = cam.orthographicSize * cam.aspect;
                float height = cam.orthographicSize;
                if (!locked)
                {
                    matrix = Matrix4x4.Ortho(-width, width, -height, height, cam.nearClipPlane, cam.farClipPlane);
                }

                // Both eyes receive the identical matrix, so the stereo pair has no projection
                // difference between eyes.
                if (stereoSupport && cam.stereoEnabled)
                {
                    cam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Left, matrix);
                    cam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Right, matrix);
                }
                else
                {
                    cam.projectionMatrix = matrix;
                }
            }
        }
    }
}
