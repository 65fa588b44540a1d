// Stand-in for Unity's Input System controls (ButtonControl, KeyControl, Vector2Control): hold the state a test sets.
namespace UnityEngine.InputSystem.Controls
{
	public class ButtonControl
	{
		readonly InputPressState _press = new InputPressState();

		public ButtonControl(string name) { this.name = name; }

		public string name { get; }
		public bool isPressed => _press.isPressed;
		public bool wasPressedThisFrame => _press.wasPressedThisFrame;
		public bool wasReleasedThisFrame => _press.wasReleasedThisFrame;
		public bool IsPressed() => _press.isPressed;

		/// <summary>Test hook: a press or release counts as this frame's (Time.frameCount).</summary>
		public void SetPressed(bool pressed) => _press.Set(pressed);
	}

	public class KeyControl : ButtonControl
	{
		public KeyControl(string name) : base(name) { }
	}

	public class Vector2Control
	{
		/// <summary>Settable by tests.</summary>
		public Vector2 value { get; set; }
	}
}
