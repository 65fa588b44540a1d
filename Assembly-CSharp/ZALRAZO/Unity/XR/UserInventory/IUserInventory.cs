/*
 * Declares a user inventory holding a handheld item array and an equipment list, with add and
 * remove calls.
 */
using ZALRAZO.Core.Unity.Interfaces;
using System.Collections.Generic;

namespace ZALRAZO.Unity.XR.UserInventory
{
    public interface IUserInventory : IUserItem
    {
        IUserInventoryItem[] handheldItems { get; }

        List<IUserInventoryItem> equipment { get; }

        /// <summary>
        /// itemIndex defaults to -1.
        /// </summary>
        bool Add(IUserInventoryItem item, int itemIndex = -1);

        bool Remove(IUserInventoryItem item);
    }
}
