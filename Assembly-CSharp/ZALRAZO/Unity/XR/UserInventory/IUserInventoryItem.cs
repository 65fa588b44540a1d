/*
 * Declares a game object exposing its read-only inventory item data.
 */
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR.UserInventory
{
    public interface IUserInventoryItem : IGameObject
    {
        IUserInventoryItemData inventoryData { get; }
    }
}
