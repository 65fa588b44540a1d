// Stand-in for Unity's render/quality settings, lights, light probes, Graphics and Gizmos: settings are held, drawing does nothing.
namespace UnityEngine
{
	public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }
	public enum LightmapBakeType { Realtime = 4, Baked = 2, Mixed = 1 }

	public struct LightBakingOutput
	{
		public LightmapBakeType lightmapBakeType;
		public bool isBaked;
	}

	public class Light : Behaviour
	{
		public LightBakingOutput bakingOutput = new LightBakingOutput { lightmapBakeType = LightmapBakeType.Realtime };
	}

	public static class LightProbes
	{
		public static void Tetrahedralize() { }
	}

	public class OcclusionPortal : Component
	{
		public bool open = true;
	}

	public static class RenderSettings
	{
		static Material s_Skybox;
		public static Material skybox
		{
			get { if (s_Skybox == null) { s_Skybox = new Material(Shader.Find("Skybox/Procedural")); s_Skybox.SetFloat("_Exposure", 1f); } return s_Skybox; }
			set { s_Skybox = value; }
		}
	}

	public static class QualitySettings
	{
		static int s_Level = 5;
		public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
		/// <summary>
		/// This is always Linear here. Unity reports the project's colour space setting.
		/// </summary>
		public static ColorSpace activeColorSpace { get { return ColorSpace.Linear; } }
		public static int GetQualityLevel() { return s_Level; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { s_Level = Mathf.Clamp(index, 0, names.Length - 1); }
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
		public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
	}
}
