// Stand-in for Unity's UnityEngine.InputSystem.InputSystem: no device sends events, so Update has nothing to process (test values reach actions at once).
namespace UnityEngine.InputSystem
{
	public static class InputSystem
	{
		public static InputSettings settings { get; set; } = new InputSettings();

		public static void Update() { }
	}

	public class InputSettings
	{
		public enum BackgroundBehavior { ResetAndDisableNonBackgroundDevices, ResetAndDisableAllDevices, IgnoreFocus }

		public BackgroundBehavior backgroundBehavior { get; set; }
	}
}
