/*
 * Holds an inventory item's name, proxy, icon, quantity, two-handed and equipment flags, and its
 * storage flags, with StoreBehaviour choosing among normal, autoWhenGrab and autoWhenInit.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR.UserInventory
{
	public interface IUserInventoryItemData
	{
		string inventoryItemName { get; set; }

		IUserInventoryItem proxy { get; set; }

		bool isEquipment { get; }

		bool storeToInventory { get; set; }

		StoreBehaviour storeBehaviour { get; set; }

		bool storingToInventory { get; set; }

		bool storedInsideInventory { get; set; }

		Sprite icon { get; set; }

		int quantity { get; set; }

		bool isTwoHanded { get; }
	}

	/// <summary>
	/// The values are explicitly 0 to 2, so normal, being 0, is what an unset field holds.
	/// </summary>
	public enum StoreBehaviour
	{
		normal = 0,

		autoWhenGrab = 1,

		autoWhenInit = 2
	}
}
