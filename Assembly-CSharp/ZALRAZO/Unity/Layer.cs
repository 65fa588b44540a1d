/*
 * Holds layer index 5, the layer Unity gives to UI by default.
 */
namespace ZALRAZO.Unity
{
	public static class Layer
	{
		public const int DEFAULT_UI_LAYER = 5;
	}
}
