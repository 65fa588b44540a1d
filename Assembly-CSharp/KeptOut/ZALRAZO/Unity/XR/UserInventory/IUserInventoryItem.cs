/*
 * A game object that exposes its IUserInventoryItemData through inventoryData.
 */
namespace ZALRAZO.Unity.XR.UserInventory
{
	public interface IUserInventoryItem : ZALRAZO.Unity.IGameObject
	{
		IUserInventoryItemData inventoryData { get; }
	}
}
