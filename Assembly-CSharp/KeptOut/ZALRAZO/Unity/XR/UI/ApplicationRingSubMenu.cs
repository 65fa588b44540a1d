/*
 * Ring submenu whose two click handlers forward quit and restart requests to the notify manager
 * singleton.
 */
namespace ZALRAZO.Unity.XR.UI
{
	public class ApplicationRingSubMenu : ControllerRingSubMenu
	{

		public void OnClickQuit()
		{
			XR.NotifyManager.instance.Quit();
		}

		public void OnClickRestart()
		{
			XR.NotifyManager.instance.Restart();
		}
	}
}
