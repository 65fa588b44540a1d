/*
 * Ring submenu that adds nothing to the base controller ring submenu.
 */
namespace ZALRAZO.Unity.XR.UI
{
	public class SettingsRingSubMenu : ControllerRingSubMenu
	{
	}
}
