/*
 * Use passes this item and the using device to the inventory's generic item-use routine, and
 * subclasses may override it.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class UsableInventoryItemTarget : MonoBehaviour
    {
        protected virtual void Use(IUserDevice userDevice)
        {
            ZALRAZO.Unity.XR.UserInventory.UserInventoryStatic.GenericItemUse(this, userDevice);
        }
    }
}
