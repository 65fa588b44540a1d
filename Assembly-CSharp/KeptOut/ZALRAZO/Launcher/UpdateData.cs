/*
 * A plain holder for one product update's slider button, reference, download URL and name.
 */
namespace ZALRAZO.Launcher
{
	internal class UpdateData
	{
		public ZALRAZO.Unity.XR.UI.UISliderButton uiSliderButton;
		public string reference;
		public string downloadURL;
		public string fullProductName;

		public UpdateData()
		{
		}
	}
}
