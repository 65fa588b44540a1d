/*
 * Adds one settable flag, canActivateTeleporterWhenTargeted, to an activable game object.
 */
namespace ZALRAZO.Unity.XR
{
	public interface ITeleporterAllowed : ZALRAZO.Unity.IGameObject, ZALRAZO.Unity.IActivable
	{
		bool canActivateTeleporterWhenTargeted { get; set; }
	}
}
