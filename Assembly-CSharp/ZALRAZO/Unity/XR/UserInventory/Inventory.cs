/*
 * Keeps the user's items in two stores: a fixed array of ten handheld slots and a growing
 * equipment list. Add and Remove pick the store from the item's isEquipment flag. After a
 * successful change, each of them raises its UnityEvent-style callback and then sends a
 * NotifyManager message. Exceptions thrown by callback listeners are logged, so the message is
 * still sent.
 */
using UnityEngine;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Interfaces;
using System;
using System.Collections.Generic;

namespace ZALRAZO.Unity.XR.UserInventory
{
    [ZALRAZOCustomEditor]
    public class Inventory : CoreMonoBehaviour, IUserInventory
    {
        #region PROPERTIES
        /// <summary>
        /// Ten fixed slots; a removed item leaves a null gap instead of shifting later items.
        /// </summary>
        public IUserInventoryItem[] handheldItems { get; private set; } = new IUserInventoryItem[10];
        public List<IUserInventoryItem> equipment { get; private set; } = new List<IUserInventoryItem>(10);

        public IUser activeUser { get; set; }
        #endregion

        #region METHODS
        /// <summary>
        /// Equipment is always appended, duplicates included. For handheld items, a non-negative
        /// itemIndex overwrites that slot and must be below 10. Otherwise the first slot that is
        /// empty or already holds this same item is used. Example: slots [A, null, B] and adding B
        /// stores it in slot 1, not 2. When all ten slots hold other items, nothing is stored, no
        /// event fires and false is returned.
        /// </summary>
        public bool Add(IUserInventoryItem item, int itemIndex = -1)
        {
            bool returnValue = false;
            if (item.inventoryData.isEquipment)
            {
                equipment.Add(item);
                returnValue = true;
            }
            else
            {
                if(itemIndex > -1)
                {
                    handheldItems[itemIndex] = item;
                    returnValue = true;
                }
                else
                {
                    for (int i = 0; i < handheldItems.Length; i++)
                    {
                        if (handheldItems[i] == null || handheldItems[i] == item)
                        {
                            itemIndex = i;
                            handheldItems[itemIndex] = item;
                            returnValue = true;
                            break;
                        }
                    }
                }
            }

            if(returnValue)
            {
                try
                {
                    onItemAdded?.Invoke(item);
                }
                catch (Exception e)
                {
                    XRLogger.LogException(e, e.Message);
                }

                // The index sent is the slot used; for equipment it stays -1.
                NotifyManager.SendMessage(this, Message.ADDED, item, itemIndex);
            }

            return returnValue;
        }

        /// <summary>
        /// Items match by inventoryItemName rather than by reference, and only the first match is
        /// removed. Returns false and raises nothing when no stored item has that name.
        /// </summary>
        public bool Remove(IUserInventoryItem item)
        {
            bool returnValue = false;
            if (item.inventoryData.isEquipment)
            {
                for (int i = 0; i < equipment.Count; i++)
                {
                    if (equipment[i] != null && equipment[i].inventoryData.inventoryItemName == item.inventoryData.inventoryItemName)
                    {
                        returnValue = true;
                        // RemoveAt shifts later equipment down one index, unlike the handheld
                        // array.
                        equipment.RemoveAt(i);
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < handheldItems.Length; i++)
                {
                    if (handheldItems[i] != null && handheldItems[i].inventoryData.inventoryItemName == item.inventoryData.inventoryItemName)
                    {
                        returnValue = true;
                        handheldItems[i] = null;
                        break;
                    }
                }
            }

            if (returnValue)
            {
                try
                {
                    onItemRemoved?.Invoke(item);
                }
                catch (Exception e)
                {
                    XRLogger.LogException(e, e.Message);
                }
                NotifyManager.SendMessage(this, Message.REMOVED, item);
            }

            return returnValue;
        }
        #endregion

        public ObjectEvent onItemAdded;
        public ObjectEvent onItemRemoved;
    }
}
