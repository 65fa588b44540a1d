// Stand-in for Unity's UnityEngine.Camera: holds its settings and does the view/projection math; Render draws nothing.
namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum StereoTargetEyeMask { None = 0, Left = 1, Right = 2, Both = 3 }

	public class Camera : Behaviour
	{
		public enum StereoscopicEye { Left, Right }

		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public RenderTexture targetTexture;
		public StereoTargetEyeMask stereoTargetEye = StereoTargetEyeMask.Both;
		/// <summary>
		/// Always false here, unlike Unity, which reports true while the camera renders in stereo.
		/// </summary>
		public bool stereoEnabled { get { return false; } }
		public bool useOcclusionCulling = true;
		public bool allowHDR = true;
		public bool allowMSAA = true;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		public int pixelWidth { get { return (int)((targetTexture != null ? targetTexture.width : Screen.width) * rect.width); } }
		public int pixelHeight { get { return (int)((targetTexture != null ? targetTexture.height : Screen.height) * rect.height); } }
		public Rect pixelRect { get { float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height; return new Rect(rect.x * w, rect.y * h, pixelWidth, pixelHeight); } }

		float? _aspect;
		public float aspect { get { return _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); } set { _aspect = value; } }

		Matrix4x4? _proj, _view;

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (_proj.HasValue) return _proj.Value;
				if (orthographic) return Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
				return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
			set { _proj = value; }
		}
		public Matrix4x4 worldToCameraMatrix
		{
			get { return _view ?? Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix; }
			set { _view = value; }
		}

		public void ResetProjectionMatrix() { _proj = null; }
		/// <summary>
		/// Empty here, so stereo matrices are dropped, unlike Unity, which keeps one for each eye.
		/// </summary>
		public void SetStereoProjectionMatrix(StereoscopicEye eye, Matrix4x4 matrix) { }
		public void SetStereoViewMatrix(StereoscopicEye eye, Matrix4x4 matrix) { }
		public void ResetStereoProjectionMatrices() { }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 v = worldToCameraMatrix.MultiplyPoint(position);
			Vector3 p = projectionMatrix.MultiplyPoint(v);
			return new Vector3((p.x + 1f) * 0.5f, (p.y + 1f) * 0.5f, -v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Matrix4x4 proj = projectionMatrix;
			Vector3 ndc = new Vector3(position.x * 2f - 1f, position.y * 2f - 1f, 0f);
			Vector3 near = proj.inverse.MultiplyPoint(new Vector3(ndc.x, ndc.y, -1f));
			Vector3 far = proj.inverse.MultiplyPoint(new Vector3(ndc.x, ndc.y, 1f));
			Vector3 dir = far - near;
			Vector3 local = dir.z != 0f ? near + dir * ((-position.z - near.z) / dir.z) : near;
			return worldToCameraMatrix.inverse.MultiplyPoint(local);
		}
		public Vector3 ScreenToViewportPoint(Vector3 position) { Rect r = pixelRect; return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z); }
		public Vector3 ViewportToScreenPoint(Vector3 position) { Rect r = pixelRect; return new Vector3(position.x * r.width + r.x, position.y * r.height + r.y, position.z); }
		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 a = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 b = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
			return new Ray(a, b - a);
		}
		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

		public void Render() { }
		public void RemoveAllCommandBuffers() { }
	}
}
