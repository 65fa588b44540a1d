/*
 * Once per frame, after Update, gives both eyes of a stereo-rendering camera the camera's own
 * projectionMatrix, so the two eyes share one projection. Start caches the Camera that LateUpdate
 * uses.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR.Stereo
{
    ///-------------------------------------------------------------------------------------------------
    /// <summary>   Stereo camera projection helper. </summary>
    ///-------------------------------------------------------------------------------------------------

    [AddComponentMenu("ZALRAZO/XR/Stereo/Stereo Projection")]
    public class StereoProjection : MonoBehaviour
    {
        Camera cam;

        void Start()
        {
            cam = GetComponent<Camera>();
        }

        void LateUpdate()
        {
            // Mono rendering is left untouched.
            if (cam.stereoEnabled)
            {
                // The left and right eyes get the same matrix.
                cam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Left, cam.projectionMatrix);
                cam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Right, cam.projectionMatrix);
            }
        }
    }
}
