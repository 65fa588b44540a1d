/*
 * Combines an activable floor and teleport surface with a maximum distance; IUserTeleportation
 * already comes in through IUserFloor.
 */
namespace ZALRAZO.Unity.XR
{
	public interface ITeleportationAnchorTarget : ZALRAZO.Unity.IActivable, IUserFloor, IUserTeleportation, ZALRAZO.Unity.IGameObject
	{
		float maxDistance { get; }
	}
}
