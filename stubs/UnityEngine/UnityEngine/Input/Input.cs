// Stand-in for Unity's legacy UnityEngine.Input: no device, nothing pressed; tests press keys/buttons with SetKey, SetMouseButton, SetButton, SetAxis, mousePosition and touches.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly Dictionary<object, InputPressState> _states = new Dictionary<object, InputPressState>();
		static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; set; }
		public static Touch[] touches { get; set; } = new Touch[0];
		public static int touchCount => touches.Length;

		public static bool GetKey(KeyCode key) => State(key).isPressed;
		public static bool GetKeyDown(KeyCode key) => State(key).wasPressedThisFrame;
		public static bool GetKeyUp(KeyCode key) => State(key).wasReleasedThisFrame;
		public static bool GetKey(string name) => State("key " + name).isPressed;
		public static bool GetKeyDown(string name) => State("key " + name).wasPressedThisFrame;
		public static bool GetKeyUp(string name) => State("key " + name).wasReleasedThisFrame;
		public static bool GetMouseButton(int button) => GetKey(MouseKey(button));
		public static bool GetMouseButtonDown(int button) => GetKeyDown(MouseKey(button));
		public static bool GetMouseButtonUp(int button) => GetKeyUp(MouseKey(button));
		/// <summary>
		/// Unity throws for a button not set up in the Input Manager; here any name works.
		/// </summary>
		public static bool GetButton(string name) => State("button " + name).isPressed;
		public static bool GetButtonDown(string name) => State("button " + name).wasPressedThisFrame;
		public static bool GetButtonUp(string name) => State("button " + name).wasReleasedThisFrame;
		/// <summary>
		/// An unset axis reads 0 here, unlike Unity, which throws for an axis not set up.
		/// </summary>
		public static float GetAxis(string axisName) => _axes.TryGetValue(axisName, out float value) ? value : 0f;

		/// <summary>Test hooks: a press or release counts as down/up during the current Time.frameCount.</summary>
		public static void SetKey(KeyCode key, bool pressed) => State(key).Set(pressed);
		public static void SetKey(string name, bool pressed) => State("key " + name).Set(pressed);
		public static void SetMouseButton(int button, bool pressed) => SetKey(MouseKey(button), pressed);
		public static void SetButton(string name, bool pressed) => State("button " + name).Set(pressed);
		public static void SetAxis(string axisName, float value) => _axes[axisName] = value;
		public static void ResetInputAxes() { _states.Clear(); _axes.Clear(); touches = new Touch[0]; }

		static KeyCode MouseKey(int button) => (KeyCode)(323 + button);

		static InputPressState State(object key)
		{
			if (!_states.TryGetValue(key, out InputPressState state))
				_states[key] = state = new InputPressState();
			return state;
		}
	}

	/// <summary>A pressed flag with the frames it went down and up, shared by the input stand-ins.</summary>
	internal class InputPressState
	{
		int _downFrame = int.MinValue, _upFrame = int.MinValue;
		public bool isPressed { get; private set; }
		public bool wasPressedThisFrame => _downFrame == Time.frameCount;
		public bool wasReleasedThisFrame => _upFrame == Time.frameCount;

		public void Set(bool pressed)
		{
			if (pressed && !isPressed) _downFrame = Time.frameCount;
			if (!pressed && isPressed) _upFrame = Time.frameCount;
			isPressed = pressed;
		}
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
}
