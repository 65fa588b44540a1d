// Stand-in for Unity's UnityEngine.KeyCode: the keys the project names, with Unity's values.
namespace UnityEngine
{
	public enum KeyCode
	{
		Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		C = 99, I = 105, J, K, L, O = 111, R = 114, T = 116, U, V, X = 120,
		KeypadEnter = 271,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, LeftControl = 306, LeftAlt = 308,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4
	}
}
