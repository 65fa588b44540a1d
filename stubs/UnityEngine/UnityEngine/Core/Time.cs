// Stand-in for Unity's UnityEngine.Time: values advanced by PlayerLoop.RunFrame (fixed step or wall clock).
namespace UnityEngine
{
	public static class Time
	{
		internal static float s_Time, s_Delta, s_Unscaled, s_UnscaledDelta, s_FixedTime, s_LevelLoad;
		internal static int s_Frame;
		internal static bool s_InFixed;

		public static float time => s_InFixed ? s_FixedTime : s_Time;
		public static float deltaTime => s_InFixed ? fixedDeltaTime : s_Delta;
		/// <summary>
		/// Unsmoothed here; Unity smooths it over frames.
		/// </summary>
		public static float smoothDeltaTime => s_Delta;
		public static float unscaledTime => s_Unscaled;
		public static float unscaledDeltaTime => s_UnscaledDelta;
		public static float fixedTime => s_FixedTime;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount => s_Frame;
		public static float timeSinceLevelLoad => s_Time - s_LevelLoad;
		public static float realtimeSinceStartup => PlayerLoop.RealTime();
	}
}
