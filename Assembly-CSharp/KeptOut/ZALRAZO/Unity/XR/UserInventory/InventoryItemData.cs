/*
 * Holds the inspector-serialized description of an item that can go into a user's inventory: its
 * name, icon, quantity, equipment and two-handed flags, and how it is stored. Serialized fields
 * back the properties. proxy, storingToInventory and storedInsideInventory are plain
 * auto-properties that Unity does not serialize, so they carry only runtime state.
 */
using ZALRAZO.Unity.Validator;
using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR.UserInventory
{
    [Serializable]
    public class InventoryItemData : IUserInventoryItemData
    {
        [SerializeField]
        [Required]
        string _inventoryItemName = string.Empty;

        [SerializeField]
        bool _isEquipment;

        public string inventoryItemName { get => _inventoryItemName; set => _inventoryItemName = value; }
        /// <summary>
        /// Read-only here; only serialization sets isEquipment and, further down, isTwoHanded.
        /// </summary>
        public bool isEquipment { get => _isEquipment; }
        public IUserInventoryItem proxy { get; set; }

        [SerializeField]
        bool _storeToInventory;

        [SerializeField]
        public StoreBehaviour _storeBehaviour;

        public bool storeToInventory { get => _storeToInventory; set => _storeToInventory = value; }

        public StoreBehaviour storeBehaviour { get => _storeBehaviour; set => _storeBehaviour = value; }

        public bool storingToInventory { get; set; }

        public bool storedInsideInventory { get; set; }

        [SerializeField]
        [Required]
        Sprite _icon;

        [SerializeField]
        [Optional]
        int _quantity;

        public Sprite icon { get => _icon; set => _icon = value; }
        public int quantity { get => _quantity; set => _quantity = value; }

        [SerializeField]
        bool _isTwoHanded;

        public bool isTwoHanded => _isTwoHanded;
    }
}
