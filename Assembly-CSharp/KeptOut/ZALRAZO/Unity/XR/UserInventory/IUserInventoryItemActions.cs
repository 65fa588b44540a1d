/*
 * Two calls on a game object: GrabFromInventory for a given Side, and StoreToInventory.
 */
namespace ZALRAZO.Unity.XR.UserInventory
{
	public interface IUserInventoryItemActions : ZALRAZO.Unity.IGameObject
	{
		void GrabFromInventory(Side side);

		void StoreToInventory();
	}
}
