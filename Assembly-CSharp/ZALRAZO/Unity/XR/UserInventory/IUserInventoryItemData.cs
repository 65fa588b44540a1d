/*
 * Declares the StoreBehaviour enum and per-item inventory data: a name, a proxy, equipment and
 * two-handed flags, storing states, an icon and a quantity.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR.UserInventory
{
    public enum StoreBehaviour
    {
        /// <summary>
        /// Values are implicit, from normal at 0 to Stayinhand at 6.
        /// </summary>
        normal,
        autoWhenGrab,
        autoWhenInit,
        StashSlot,
        Destroy,
        KeepPriority,
        Stayinhand,
    }

    public interface IUserInventoryItemData
    {
        string inventoryItemName { get; set; }

        IUserInventoryItem proxy { get; set; }

        bool isEquipment { get; }

        bool storeToInventory { set; get; }

        StoreBehaviour storeBehaviour { set; get; }

        bool storingToInventory { set; get; }

        bool storedInsideInventory { set; get; }

        Sprite icon { set; get; }

        int quantity { set; get; }

        bool isTwoHanded { get; }
    }
}
