// Stand-in for Unity's Input System actions (InputAction, InputActionMap, InputActionAsset, InputActionReference): no binding is read; a test feeds an action with SetValue.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
	public class InputAction
	{
		readonly InputPressState _press = new InputPressState();
		object _value;

		public InputAction(string name = null) { this.name = name; }

		public string name { get; }
		public InputActionMap actionMap { get; internal set; }
		public bool enabled { get; private set; }
		public event Action<CallbackContext> performed;
		public event Action<CallbackContext> canceled;

		public void Enable() => enabled = true;
		/// <summary>
		/// Clears the value without firing canceled; Unity's Disable cancels an action in progress
		/// and fires canceled.
		/// </summary>
		public void Disable() { enabled = false; _value = null; _press.Set(false); }
		public bool IsPressed() => _press.isPressed;
		public bool WasPressedThisFrame() => _press.wasPressedThisFrame;
		public bool WasReleasedThisFrame() => _press.wasReleasedThisFrame;

		public TValue ReadValue<TValue>() where TValue : struct
		{
			if (_value is TValue value) return value;
			if (_value is bool b && typeof(TValue) == typeof(float)) return (TValue)(object)(b ? 1f : 0f);
			// A stored value of another type gives default here; Unity throws on a value type
			// mismatch.
			return default;
		}

		/// <summary>
		/// Test hook: what a bound control sends (bool, float, Vector2...). Ignored while disabled. A non-zero
		/// value fires performed, a return to zero fires canceled; magnitude 0.5 or more counts as pressed.
		/// </summary>
		public void SetValue(object value)
		{
			if (!enabled) return;
			_value = value;
			float magnitude = value is bool b ? (b ? 1f : 0f) : value is float f ? Mathf.Abs(f) : value is Vector2 v2 ? v2.magnitude : value is Vector3 v3 ? v3.magnitude : 0f;
			_press.Set(magnitude >= 0.5f);
			(magnitude > 0f ? performed : canceled)?.Invoke(new CallbackContext(this));
		}

		public struct CallbackContext
		{
			internal CallbackContext(InputAction action) { this.action = action; }

			public InputAction action { get; }
			public TValue ReadValue<TValue>() where TValue : struct => action.ReadValue<TValue>();
			public override string ToString() => "{ action=" + action?.name + " }";
		}
	}

	public class InputActionMap
	{
		readonly List<InputAction> _actions = new List<InputAction>();

		public InputActionMap(string name = null) { this.name = name; }

		public string name { get; }

		public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
		{
			InputAction found = _actions.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
			if (found == null && throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + name + "'");
			return found;
		}

		public InputAction AddAction(string name)
		{
			var action = new InputAction(name) { actionMap = this };
			_actions.Add(action);
			return action;
		}
	}

	public class InputActionAsset : ScriptableObject
	{
		readonly List<InputActionMap> _maps = new List<InputActionMap>();

		public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
		{
			InputActionMap found = _maps.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
			if (found == null && throwIfNotFound) throw new ArgumentException("No action map '" + nameOrId + "'");
			return found;
		}

		public InputActionMap AddActionMap(string name)
		{
			var map = new InputActionMap(name);
			_maps.Add(map);
			return map;
		}
	}

	public class InputActionReference : ScriptableObject
	{
		public InputAction action { get; private set; }

		public static InputActionReference Create(InputAction action) => new InputActionReference { action = action };
	}
}
