// Stand-in for Unity's UnityEngine.Assertions.Assert: a failed assertion is logged as Unity's player does.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static void IsNotNull(object value, string message = null)
		{
			if (value == null || (value is Object o && !o)) Debug.LogError("Assertion failure. Value was Null" + (message != null ? "\n" + message : ""));
		}
	}
}
namespace UnityEngine.Assertions.Must
{
	public static class MustExtensions { }
}
