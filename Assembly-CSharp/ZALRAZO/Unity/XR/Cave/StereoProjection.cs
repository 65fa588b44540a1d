/*
 * Each LateUpdate with stereo enabled, copies the camera's mono projection matrix to both eyes, so
 * both eyes render with the same projection.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR.Cave
{
    public class StereoProjection : ZALRAZO.Core.Unity.CoreMonoBehaviour
    {
        Camera _cam;

        void Start()
        {
            _cam = GetComponent<Camera>();
        }

        void LateUpdate()
        {
            if (_cam.stereoEnabled)
            {
                _cam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Left, _cam.projectionMatrix);
                _cam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Right, _cam.projectionMatrix);
            }
        }
    }
}
