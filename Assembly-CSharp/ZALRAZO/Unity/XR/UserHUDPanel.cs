using System.Collections;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Base class for panel attached to the user HUD (Shortcut, HelpPanel...).
	/// </summary>
	[ZALRAZOCustomEditor]
	public abstract class UserHUDPanel : CoreMonoBehaviour, IUserHUDPanel
	{
		/// <summary>
		/// Invokes when the panel is initialized.
		/// </summary>
		public abstract IEnumerator Init();
		/// <summary>
		/// Invokes the update function.
		/// </summary>
		public abstract void UpdateHUD();
	}
}
