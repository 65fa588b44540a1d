using System;
using UnityEngine;
using Xunit;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UserInventory;

namespace ZALRAZO.Tests.XR
{
	public class InventoryTestItem : MonoBehaviour, IUserInventoryItem
	{
		/// <summary>
		/// Each item has its own data, holding the name it is added under.
		/// </summary>
		public InventoryItemData data = new InventoryItemData();
		public IUserInventoryItemData inventoryData => data;
	}

	[Collection("PlayerLoop")]
	public class InventoryTests : IDisposable
	{
		public InventoryTests() { PlayerLoop.Reset(); }
		public void Dispose() { PlayerLoop.Reset(); }

		static InventoryTestItem Item(string name)
		{
			InventoryTestItem item = new GameObject(name).AddComponent<InventoryTestItem>();
			item.data.inventoryItemName = name;
			return item;
		}

		[Fact]
		public void HandheldItemsTakeTheFirstFreeSlotAndGiveItBack()
		{
			NotifyManager.GetOrCreateInstance(true);
			Inventory inventory = new GameObject("Inventory").AddComponent<Inventory>();
			InventoryTestItem wrench = Item("wrench"), torch = Item("torch"), glove = Item("glove");

			Assert.True(inventory.Add(wrench));
			Assert.True(inventory.Add(torch));
			Assert.Same(torch, inventory.handheldItems[1]);

			Assert.True(inventory.Remove(wrench));
			// Removing frees slot 0 and leaves the torch in slot 1.
			Assert.Null(inventory.handheldItems[0]);
			Assert.True(inventory.Add(glove));
			// The next item takes the lowest free slot, 0, not a new slot 2.
			Assert.Same(glove, inventory.handheldItems[0]);
			// Removing an item that is no longer held returns false.
			Assert.False(inventory.Remove(wrench));
		}
	}
}
