/*
 * Builds an off-axis perspective projection each frame, so that a camera's frustum passes exactly
 * through the edges of a ProjectionScreen as seen from an origin transform. LateUpdate chooses
 * that origin. In stereo it builds one matrix per eye from the StereoRendering's left and right
 * reference transforms and also sets per-eye view matrices from them. Otherwise it uses the
 * camera's own transform. ComputeOffMatrix turns the screen's position and rect into frustum edges
 * at unit depth and scales them to the near plane, and PerspectiveOffCenter builds the matrix from
 * those edges.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR.Cave
{
    public class OffAxisProjection : ZALRAZO.Core.Unity.CoreMonoBehaviour
    {
        Camera _cam;

        public ProjectionScreen screen;

        /// <summary>
        /// Frustum edges stored as slopes at unit depth. While a screen is set, every
        /// ComputeOffMatrix call overwrites them, so in stereo they end up holding the right eye's
        /// values.
        /// </summary>
        public float left = -1;
        public float right = 1;
        public float bottom = -1;
        public float top = 1;

        public StereoRendering rendering;

        void Start()
        {
            Debug.Log("[CAVE] OffAxisProjection", this);
            _cam = GetComponent<Camera>();
        }

        Matrix4x4 ComputeOffMatrix( Transform origin, float nearClipPlane, float farClipPlane )
        {
            if (screen != null)
            {
                // The camera faces the same way as the screen, so the screen plane stays
                // perpendicular to the view axis.
                _cam.transform.rotation = screen.transform.rotation;

                // Dividing by z projects each edge to unit depth. A centred screen 2 units ahead
                // with rect xMin -1 and xMax 1 gives left -0.5 and right 0.5, and a near plane of
                // 0.3 then gives -0.15 and 0.15.
                var localScreenPosition = origin.InverseTransformPoint(screen.transform.position);
                left = (localScreenPosition.x + screen.rect.xMin) / localScreenPosition.z;
                right = (localScreenPosition.x + screen.rect.xMax) / localScreenPosition.z;
                top = (localScreenPosition.y + screen.rect.yMax) / localScreenPosition.z;
                bottom = (localScreenPosition.y + screen.rect.yMin) / localScreenPosition.z;
            }

            var matrixleft = left * nearClipPlane;
            var matrixright = right * nearClipPlane;
            var matrixbottom = bottom * nearClipPlane;
            var matrixtop = top * nearClipPlane;

            return PerspectiveOffCenter(matrixleft, matrixright, matrixbottom, matrixtop, nearClipPlane, farClipPlane);
        }

		void LateUpdate()
		{
                if (_cam.stereoEnabled)
                {
                    var m = ComputeOffMatrix(rendering.leftReference, _cam.nearClipPlane, _cam.farClipPlane);
                    var n = ComputeOffMatrix(rendering.rightReference, _cam.nearClipPlane, _cam.farClipPlane);
                    _cam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Left, m);
                    _cam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Right, n);

                    // Unity camera space looks down negative z, so the reference's local space is
                    // flipped in z to form a view matrix.
                    var mtx = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1));
                    Matrix4x4 mLeft = GetComponent<Camera>().worldToCameraMatrix = mtx * rendering.leftReference.worldToLocalMatrix;
                    Matrix4x4 mRight = GetComponent<Camera>().worldToCameraMatrix = mtx * rendering.rightReference.worldToLocalMatrix;
                     _cam.SetStereoViewMatrix(Camera.StereoscopicEye.Left, mLeft);
                    _cam.SetStereoViewMatrix(Camera.StereoscopicEye.Right, mRight);
                    return;
                }

            _cam.projectionMatrix = ComputeOffMatrix(_cam.transform, _cam.nearClipPlane, _cam.farClipPlane);

        }

        static Matrix4x4 PerspectiveOffCenter(float left, float right, float bottom, float top, float near, float far)
        {
            // This is the glFrustum layout. When left equals -right and bottom equals -top, a and
            // b are zero and the frustum is symmetric.
            var x = 2.0f * near / (right - left);
            var y = 2.0f * near / (top - bottom);
            var a = (right + left) / (right - left);
            var b = (top + bottom) / (top - bottom);
            var c = -(far + near) / (far - near);
            var d = -(2.0f * far * near) / (far - near);
            var e = -1.0f;
            var m = Matrix4x4.zero;
            m[0, 0] = x; m[0, 1] = 0; m[0, 2] = a; m[0, 3] = 0.0f;
            m[1, 0] = 0; m[1, 1] = y; m[1, 2] = b; m[1, 3] = 0.0f;
            m[2, 0] = 0; m[2, 1] = 0; m[2, 2] = c; m[2, 3] = d;
            m[3, 0] = 0; m[3, 1] = 0; m[3, 2] = e; m[3, 3] = 0.0f;

            return m;
        }
    }
}
