/*
 * Uses up one unit of the item held by a device and does nothing if the device has no
 * IUserInventoryItem. At zero the user releases the device, which is then destroyed; otherwise
 * "update_inventory_quantity" is sent with the item.
 */
using ZALRAZO.Unity.XR;
using UnityEngine;

namespace ZALRAZO.Unity.XR.UserInventory {
    public static class UserInventoryStatic {
        public static void GenericItemUse(MonoBehaviour sender, IUserDevice userDevice) {
            var item = userDevice.gameObject.GetComponent<IUserInventoryItem>();
            if(item != null) {
                item.inventoryData.quantity--;
                if(item.inventoryData.quantity == 0) {
                    var sourceGameObject = userDevice.gameObject;
                    userDevice.activeUser.Release(userDevice.gameObject, true, null);
                    GameObject.Destroy(sourceGameObject);
                } else {
                    NotifyManager.SendMessage(sender, "update_inventory_quantity", item);
                }
            }
        }
    }
}
