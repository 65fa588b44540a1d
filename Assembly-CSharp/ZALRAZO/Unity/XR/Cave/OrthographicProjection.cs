/*
 * Drives a camera with an orthographic matrix written through projectionMatrix instead of Unity's
 * orthographic mode, plus a debug GUI for editing that matrix by hand. Enabling the component sets
 * active, which captures the camera and remembers its orthographic flag. Disabling restores the
 * flag and resets the projection. While active, LateUpdate rebuilds the matrix from
 * orthographicSize and aspect unless locked, then writes it either to both eyes or to the mono
 * projection. The GUI and LateUpdate share matrix and locked, so slider edits last only while
 * locked.
 */
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR.UI;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Cave
{
    public class OrthographicProjection: ZALRAZO.Core.Unity.CoreMonoBehaviour
    {
        /// <summary>
        /// Assigning the current value does nothing, so UpdateActive runs only on a real change.
        /// </summary>
        public override bool active
        {
            get => _active;
            set
            {
                if(_active != value)
                {
                    _active = value;
                    UpdateActive(_active);
                }
            }
        }

        /// <summary>
        /// Decides between per-eye and mono matrices, both when applying in LateUpdate and when
        /// resetting on deactivation.
        /// </summary>
        public bool stereoSupport = true;

        /// <summary>
        /// Current projection. It is seeded from the camera on activation and left untouched by
        /// LateUpdate while locked.
        /// </summary>
        public Matrix4x4 matrix;
        public bool locked;

        Camera _cam;
        /// <summary>
        /// The camera's orthographic flag from before activation, restored on deactivation.
        /// </summary>
        bool _wasOrthographic;

        void UpdateActive(bool value)
        {
            if(value)
            {
                // _cam also marks the active state: LateUpdate and deactivation act only while it
                // is set.
                _cam = GetComponent<Camera>();
                matrix = _cam.projectionMatrix;
                _wasOrthographic = _cam.orthographic;
                // The flag is cleared while active, so only the supplied Ortho matrix makes the
                // view orthographic.
                _cam.orthographic = false;
            }
            else if(_cam)
            {
                // Resetting hands the projection back to Unity, using the same stereo choice as
                // LateUpdate.
                ResetMatrix(_cam);
                _cam.orthographic = _wasOrthographic;
                _cam = null;
           }
        }

        void ResetMatrix(Camera camera)
        {
            if(camera)
            {
                if(stereoSupport && camera.stereoEnabled)
                {
                    camera.ResetStereoProjectionMatrices();
                }
                else
                {
                    camera.ResetProjectionMatrix();
                }
            }
        }

        void OnEnable()
        {
            active = true;
        }

        void OnDisable()
        {
            active = false;
        }

        /// <summary>
        /// Shows or hides the panel body. The debug flag hides the whole panel.
        /// </summary>
        bool _showGui = true;

        public bool debug;

        void OnGUI()
        {
            if(debug)
            {
                var w = Screen.width;
                var h = Screen.height;
                // When a parent UIRoot has a screen, that screen's size replaces the window size
                // so the panel fits that surface.
                if (GetComponentInParent<UIRoot>())
                {
                    var s = GetComponentInParent<UIRoot>().screen;
                    if (s)
                    {
                        w = Mathf.FloorToInt(s.GetScreenWidth(false));
                        h = Mathf.FloorToInt(s.GetScreenHeight(false));
                    }
                }

                // Leaves a 40-pixel margin on every side.
                GUILayout.BeginArea(new Rect(40, 40, w - 80, h - 80));

                GUILayout.BeginHorizontal();

                GUILayout.Label("Show GUI");

                if (!_showGui && GUILayout.Button("On", GUILayout.MaxWidth(150)))
                {
                    _showGui = true;
                }
                if (_showGui && GUILayout.Button("Off", GUILayout.MaxWidth(150)))
                {
                    _showGui = false;
                }

                GUILayout.EndHorizontal();

                if (_showGui)
                {
                    GUILayout.BeginHorizontal();

                    GUILayout.Label("Active");

                    if (!active && GUILayout.Button("On", GUILayout.MaxWidth(150)))
                    {
                        active = true;
                    }
                    if (active && GUILayout.Button("Off", GUILayout.MaxWidth(150)))
                    {
                        active = false;
                    }

                    GUILayout.EndHorizontal();

                    if (active)
                    {
                        // Sixteen sliders, one per element, each limited to -3..3. Unless locked
                        // is on, LateUpdate overwrites these edits in the next frame.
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

                        GUILayout.Label("Matrix locking");

                        if (!locked && GUILayout.Button("On", GUILayout.MaxWidth(150)))
                        {
                            locked = true;
                        }
                        if (locked && GUILayout.Button("Off", GUILayout.MaxWidth(150)))
                        {
                            locked = false;
                        }

                        GUILayout.EndHorizontal();
                    }
                    else
                    {
                        // Stereo support is offered only while inactive. While active, it decides
                        // which matrices LateUpdate writes and which reset runs on deactivation.
                        GUILayout.BeginHorizontal();

                        GUILayout.Label("Stereo support");

                        if (!stereoSupport && GUILayout.Button("On", GUILayout.MaxWidth(150)))
                        {
                            stereoSupport = true;
                        }
                        if (stereoSupport && GUILayout.Button("Off", GUILayout.MaxWidth(150)))
                        {
                            stereoSupport = false;
                        }

                        GUILayout.EndHorizontal();


                    }

                    var cam = GetComponent<Camera>();

                    GUILayout.BeginHorizontal();
                    GUILayout.Label($"Orthographic size = {cam.orthographicSize:0.00}");
                    // Orthographic size ranges from 0 to 5. While unlocked, it sets the matrix
                    // bounds in LateUpdate.
                    cam.orthographicSize = GUILayout.HorizontalSlider(cam.orthographicSize, 0, 5, GUILayout.MaxWidth(450));
                    GUILayout.EndHorizontal();
                }

                GUILayout.EndArea();
            }
        }

        void LateUpdate()
        {
            if(_cam)
            {
                // Half extents: size 2 with aspect 1.5 gives h 3 and v 2, so Ortho spans -3..3 by
                // -2..2.
                var h = _cam.orthographicSize * _cam.aspect;
                var v = _cam.orthographicSize;

                if (!locked)
                {
                    matrix = Matrix4x4.Ortho(
                        -h, h,
                        -v, v,
                        _cam.nearClipPlane,
                        _cam.farClipPlane
                     );
                }

                // Both eyes receive the same matrix, so there is no parallax between them.
                if(stereoSupport && _cam.stereoEnabled)
                {
                    _cam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Left, matrix);
                    _cam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Right, matrix); 
                }
                else
                {
                    _cam.projectionMatrix = matrix;
                }
            }
        }
    }
}
