// Stand-in for Unity's Input System Keyboard and Mouse: present, nothing pressed; tests press with e.g. Keyboard.current.escapeKey.SetPressed(true).
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
	public class Keyboard
	{
		readonly Dictionary<string, KeyControl> _keys = new Dictionary<string, KeyControl>();

		/// <summary>Settable by tests; null means no keyboard.</summary>
		public static Keyboard current { get; set; } = new Keyboard();

		KeyControl Key(string name)
		{
			if (!_keys.TryGetValue(name, out KeyControl key))
				_keys[name] = key = new KeyControl(name);
			return key;
		}

		public KeyControl escapeKey => Key("escape");
		public KeyControl enterKey => Key("enter");
		public KeyControl numpadEnterKey => Key("numpadEnter");
		public KeyControl tabKey => Key("tab");
		public KeyControl spaceKey => Key("space");
		public KeyControl leftShiftKey => Key("leftShift");
		public KeyControl leftAltKey => Key("leftAlt");
		public KeyControl leftCtrlKey => Key("leftCtrl");
		public KeyControl digit0Key => Key("0");
		public KeyControl digit1Key => Key("1");
		public KeyControl digit2Key => Key("2");
		public KeyControl digit3Key => Key("3");
		public KeyControl digit4Key => Key("4");
		public KeyControl digit5Key => Key("5");
		public KeyControl digit6Key => Key("6");
		public KeyControl digit7Key => Key("7");
		public KeyControl digit8Key => Key("8");
		public KeyControl digit9Key => Key("9");
		public KeyControl numpad0Key => Key("numpad0");
		public KeyControl numpad1Key => Key("numpad1");
		public KeyControl numpad2Key => Key("numpad2");
		public KeyControl numpad3Key => Key("numpad3");
		public KeyControl numpad4Key => Key("numpad4");
		public KeyControl numpad5Key => Key("numpad5");
		public KeyControl numpad6Key => Key("numpad6");
		public KeyControl numpad7Key => Key("numpad7");
		public KeyControl numpad8Key => Key("numpad8");
		public KeyControl numpad9Key => Key("numpad9");
		public KeyControl f1Key => Key("f1");
		public KeyControl f2Key => Key("f2");
		public KeyControl f3Key => Key("f3");
		public KeyControl f4Key => Key("f4");
		public KeyControl f5Key => Key("f5");
		public KeyControl f6Key => Key("f6");
		public KeyControl f7Key => Key("f7");
		public KeyControl f8Key => Key("f8");
		public KeyControl f9Key => Key("f9");
		public KeyControl f10Key => Key("f10");
		public KeyControl f11Key => Key("f11");
		public KeyControl f12Key => Key("f12");
	}

	public class Mouse
	{
		/// <summary>Settable by tests; null means no mouse.</summary>
		public static Mouse current { get; set; } = new Mouse();

		public ButtonControl leftButton { get; } = new ButtonControl("leftButton");
		public ButtonControl rightButton { get; } = new ButtonControl("rightButton");
		public ButtonControl middleButton { get; } = new ButtonControl("middleButton");
		public Vector2Control position { get; } = new Vector2Control();
	}
}
