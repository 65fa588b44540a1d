/*
 * Adds one settable highlight color of type Highlight.Color, not UnityEngine.Color.
 */
namespace ZALRAZO.Unity.XR
{
	public interface IHighlight
	{
		ZALRAZO.Unity.XR.Highlight.Color highlightColor { get; set; }
	}
}
