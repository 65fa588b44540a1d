// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout): draws nothing; a button is never clicked and a slider keeps its value.
namespace UnityEngine
{
	public sealed class GUILayoutOption { }

	public static class GUI
	{
		public static void Label(Rect position, string text) { }
	}

	public static class GUILayout
	{
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(); }
	}
}
