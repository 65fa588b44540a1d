/*
 * Vive variant of the headset panel, with no members of its own.
 */
namespace ZALRAZO.Unity.XR.UI
{
	public class UIVive : UIHeadset
	{
	}
}
