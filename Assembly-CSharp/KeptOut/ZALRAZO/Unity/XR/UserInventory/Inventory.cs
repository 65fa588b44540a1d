/*
 * Keeps a user's items in two stores: a fixed array of ten handheld slots and a growable equipment
 * list. Each item's inventoryData.isEquipment decides which store it goes to. Add and Remove
 * change those stores and, only when they succeed, send an "added" or "removed" message through
 * NotifyManager with this inventory as sender.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR.UserInventory
{
    public class Inventory : MonoBehaviour, IUserInventory
    {
        #region fields
        private IUser _activeUser;
        #endregion fields

        #region properties
        public IUser activeUser { get { return _activeUser; } set { _activeUser = value; } }
        /// <summary>
        /// Ten fixed slots; an empty slot is null, and Add without an index fills the lowest empty
        /// one.
        /// </summary>
        public IUserInventoryItem[] handheldItems { get; private set; } = new IUserInventoryItem[10];
        /// <summary>
        /// The 10 is only a starting capacity; the list grows, and the same item can be added more
        /// than once.
        /// </summary>
        public List<IUserInventoryItem> equipment { get; private set; } = new List<IUserInventoryItem>(10);
        #endregion properties

        #region IUserInventory

        /// <summary>
        /// For equipment the index is not used to place the item, but it is still passed into the
        /// "added" message as given (-1 by default).
        /// </summary>
        public bool Add(IUserInventoryItem item, int itemIndex = -1)
        {
            bool sucess = false;
            if (item.inventoryData.isEquipment == true)
            {
                equipment.Add(item);
                sucess = true;
            }
            else
            {
                // An explicit index overwrites whatever already sits in that slot, and no
                // "removed" message is sent for the replaced item.
                if (itemIndex > -1)
                {
                    handheldItems[itemIndex] = item;
                    sucess = true;
                }
                else
                {
                    // Example: if slots 0 and 1 are full and slot 2 is null, the item goes to slot
                    // 2 and the message carries 2. If all ten slots are full, Add returns false
                    // and sends nothing.
                    for (int i = 0; i < handheldItems.Length; ++i)
                    {
                        if (handheldItems[i] == null)
                        {
                            itemIndex = i;
                            handheldItems[itemIndex] = item;
                            sucess = true;
                            break;
                        }
                    }
                }
            }

            if (sucess == true)
            {
                NotifyManager.SendMessage(this, "added", item, itemIndex);
            }

            return sucess;
        }

        /// <summary>
        /// Matches by inventoryItemName rather than by reference, and removes only the first match
        /// found.
        /// </summary>
        public bool Remove(IUserInventoryItem item)
        {
            bool sucess = false;
            if (item.inventoryData.isEquipment == true)
            {
                for (int i = 0; i < equipment.Count; ++i)
                {
                    if (equipment[i] != null && equipment[i].inventoryData.inventoryItemName == item.inventoryData.inventoryItemName)
                    {
                        sucess = true;
                        equipment.RemoveAt(i);
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < handheldItems.Length; ++i)
                {
                    if (handheldItems[i] != null && handheldItems[i].inventoryData.inventoryItemName == item.inventoryData.inventoryItemName)
                    {
                        sucess = true;
                        handheldItems[i] = null;
                        break;
                    }
                }
            }

            if (sucess == true)
            {
                // The message carries the item that was passed in, not the stored instance, and it
                // carries no slot index.
                NotifyManager.SendMessage(this, "removed", item);
            }

            return sucess;
        }
        #endregion IUserInventory
    }
}
