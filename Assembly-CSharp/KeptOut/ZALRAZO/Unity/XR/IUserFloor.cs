/*
 * Extends a teleport surface with a walkable flag and its FloorTypes value.
 */
namespace ZALRAZO.Unity.XR
{
	public interface IUserFloor : IUserTeleportation
	{
		bool isWalkable { get; }


		FloorTypes floorType { get; }
	}
}
