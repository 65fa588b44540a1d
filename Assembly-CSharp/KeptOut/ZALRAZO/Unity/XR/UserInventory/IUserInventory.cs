/*
 * An item holder, itself an IUserItem, that keeps an array of handheld items and a list of
 * equipment, with Add and Remove both returning a bool.
 */
using System.Collections.Generic;

namespace ZALRAZO.Unity.XR.UserInventory
{
	public interface IUserInventory : IUserItem
	{
		IUserInventoryItem[] handheldItems { get; }

		List<IUserInventoryItem> equipment { get; }

		bool Add(IUserInventoryItem item, int itemIndex = -1);

		bool Remove(IUserInventoryItem item);
	}
}
