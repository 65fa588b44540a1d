/*
 * Uses one unit of the inventory item on a device. When the quantity reaches exactly zero, the
 * device is released from its active user and its GameObject is destroyed. Otherwise an
 * UPDATE_INVENTORY_QUANTITY message carrying the item is sent. Devices without an
 * IUserInventoryItem component are ignored.
 */
using ZALRAZO.Unity.XR.Types;
using UnityEngine;

namespace ZALRAZO.Unity.XR.UserInventory {

    public static class UserInventoryStatic {

        public static void GenericItemUse(MonoBehaviour sender, IUserDevice userDevice) {
            
            if(userDevice.gameObject.TryGetComponent(out IUserInventoryItem inventoryItem)) {
                inventoryItem.inventoryData.quantity--;

                if(inventoryItem.inventoryData.quantity == 0) {
                    GameObject deviceGO = userDevice.gameObject;
                    userDevice.activeUser.Release(userDevice.gameObject, true);
                    GameObject.Destroy(deviceGO);
                }
                else {
                    NotifyManager.SendMessage(sender, Message.UPDATE_INVENTORY_QUANTITY, inventoryItem);
                }
            }
        }
    }
}
