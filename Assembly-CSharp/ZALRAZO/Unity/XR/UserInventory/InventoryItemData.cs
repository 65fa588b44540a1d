/*
 * Serializable per-item settings read by the inventory code. isEquipment decides whether Inventory
 * stores an item in the equipment list or a handheld slot, and inventoryItemName is the key
 * Inventory.Remove uses to match items. Name and icon are marked Required.
 */
using UnityEngine;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Validator;

namespace ZALRAZO.Unity.XR.UserInventory
{
    [System.Serializable]
    public class InventoryItemData : IUserInventoryItemData
    {
        [SerializeField] private bool _isEquipment;
        [SerializeField, Required] private string _inventoryItemName = string.Empty;

        [SerializeField] private bool _storeToInventory;
        [SerializeField] private StoreBehaviour _storeBehaviour;

        [SerializeField, Required] private Sprite _icon;
        [SerializeField, Optional] private int _quantity;

        [SerializeField] private bool _isTwoHanded;

        public string inventoryItemName { get => _inventoryItemName; set => _inventoryItemName = value; }
        public bool isEquipment => _isEquipment;

        /// <summary>
        /// Set at runtime only; not a serialized field.
        /// </summary>
        public IUserInventoryItem proxy { get; set; }

        public bool storeToInventory { get => _storeToInventory; set => _storeToInventory = value; }
        public StoreBehaviour storeBehaviour { get => _storeBehaviour; set => _storeBehaviour = value; }
        /// <summary>
        /// Runtime-only flags; UserClassicPassiveInventorySlot sets storedInsideInventory when it
        /// displays the item.
        /// </summary>
        public bool storingToInventory { get; set; }
        public bool storedInsideInventory { get; set; }

        public Sprite icon { get => _icon; set => _icon = value; }
        public int quantity { get => _quantity; set => _quantity = value; }

        public bool isTwoHanded => _isTwoHanded;
    }
}
