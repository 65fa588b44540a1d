/*
 * Runs the inventory panel for the active user: active slots for items that can be taken into a
 * hand, and passive slots for equipment. Inventory ADDED and REMOVED messages from NotifyManager
 * place items in slots or clear them. _currentSlots records which active slot each hand is
 * holding, and the release, take and swap helpers keep it current as hands and devices change.
 * AsyncInit has to run before those messages are handled, because it fetches the active user,
 * initialises every slot and subscribes the handlers; OnDestroy removes them. SaveToJSON stores
 * slot contents by replay ID, and LoadFromJSON re-adds them through the user's inventory, so the
 * same message path rebuilds the panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Audio;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Serialization;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Unity.XR.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.XR.UserInventory
{
    public abstract class UserInventoryBase : ReplayableBase
    {
        /// <summary>
        /// Base dialog name; the help methods append "_VR" or "_Classic" to it according to the
        /// active user's type.
        /// </summary>
        public const string HAS_INVENTORY_ITEM_HUD_DIALOG_NAME = "inventoryHasItems";
        public const string STORE_ITEM_HUD_DIALOG_NAME = "inventoryStoreItems";
        /// <summary>
        /// Index of the active slot whose item each hand currently holds, or -1 when it holds none.
        /// Both keys exist from construction, so reading Left or Right never fails. AssignToSlot,
        /// TakeObjectFromSlot and ProcessSlotIndex set it, DoRelease resets it to -1, and
        /// SaveToJSON writes it as leftID and rightID.
        /// </summary>
        protected Dictionary<Side, int> _currentSlots = new Dictionary<Side, int>() { { Side.Left, -1 }, { Side.Right, -1 } };
        /// <summary>
        /// Active slots. AsyncInit calls Init(i) on each one, so a slot's array position and its
        /// index are the same number; AssignToSlot uses activeSlot.ID as the value it stores in
        /// _currentSlots.
        /// </summary>
        [SerializeField, Required]
        protected UserInventorySlot[] _slots;

        protected IUser _activeUser;
        protected AudioSource _audioSource;

        /// <summary>
        /// Equipment slots. Unlike the active slots, they are matched to items by inventoryItemName
        /// rather than by reference.
        /// </summary>
        [SerializeField, Required]
        protected UserClassicPassiveInventorySlot[] _passiveItemsSlots;

        protected Canvas _canvas;
        protected CanvasGroup _canvasGroup;
        protected BaseRaycaster _raycaster;

        /// <summary>
        /// When set, AsyncInit unlocks the inventory after base initialisation. Otherwise it stays
        /// locked until an ACTIVITY_STARTED message arrives.
        /// </summary>
        [SerializeField]
        private bool _unlockAfterInit;
        /// <summary>
        /// While locked, adding an item to an active slot does not start the open-inventory help
        /// dialog.
        /// </summary>
        private bool _locked = true;

        protected const int __INVENTORY_BASE_SAVE_VERSION = 1;

        public virtual bool locked
        {
            get => this._locked;
            set => this._locked = value;
        }

        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.UI_SCREENS;

        /// <summary>
        /// Caches the child Canvas and CanvasGroup and hides the panel at startup. AssignRaycaster
        /// only fills _raycaster while it is still null, so the second call in AsyncInit changes
        /// nothing once one has been found.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            this._canvas = this.GetComponentInChildren<Canvas>();
            this._canvasGroup = this.GetComponentInChildren<CanvasGroup>();

            this.AssignRaycaster();

            if (this._canvas != null)
            {
                UIUtils.HideElement(this._canvasGroup, this._canvas, this._raycaster);
            }
        }

        public override IEnumerator AsyncInit()
        {
            // Defers the rest of initialisation by one frame before the raycaster lookup is
            // repeated and the active user is read.
            yield return null;

            this.AssignRaycaster();

            // Stored here so that OnDestroy can unsubscribe from the same user object that
            // AsyncInit subscribes to below.
            this._activeUser = NotifyManager.instance.activeUser;


            for (int i = 0; i < this._slots.Length; i++)
            {
                UserInventoryBase self = this;
                this._slots[i].Init(i);

                // A per-iteration copy. The C# for-loop variable i is shared across iterations, so
                // a lambda that captured i directly would see its final value; with _i, clicking
                // slot 2 calls OnClickSlot(2).
                int _i = i;
                // Only slots of type Active get a click handler. Other slots are initialised but
                // never call OnClickSlot.
                if (this._slots[i].slotType == SlotType.Active)
                {
                    this._slots[i].OnClick += () => { self.OnClickSlot(_i); };
                }
            }

            for (int i = 0; i < this._passiveItemsSlots.Length; i++)
            {
                this._passiveItemsSlots[i].Init(i);
            }

            this._audioSource = this.GetComponent<AudioSource>();

            NotifyManager.instance.OnMessage += this.OnMessage;
            // Both OnMessage and this device-change handler are removed in OnDestroy.
            NotifyManager.instance.activeUser.OnDeviceChanged += this.OnUserDeviceChanged;
            UIStretchToParent.PropagateToChildren(this.transform, null);

            // The unlock happens only after the base initialisation has completed.
            yield return base.AsyncInit();

            if (this._unlockAfterInit)
                this.locked = false;
        }
        

        public override void OnDestroy()
        {
            base.OnDestroy();

            // The manager is touched during teardown only when isInstantiated reports that it
            // exists.
            if (NotifyManager.isInstantiated)
            {
                NotifyManager.instance.OnMessage -= this.OnMessage;
            }

            if (this._activeUser != null)
            {
                this._activeUser.OnDeviceChanged -= this.OnUserDeviceChanged;
            }
        }

        protected void AssignRaycaster()
        {
            if (this._raycaster == null && this._canvas != null)
            {
                this._raycaster = this._canvas.GetComponent<BaseRaycaster>();
            }
        }

        /// <summary>
        /// For Inventory senders, ADDED expects the item at parameters[0] and the desired slot
        /// index at parameters[1], and REMOVED expects the item at parameters[0].
        /// UPDATE_INVENTORY_QUANTITY and ACTIVITY_STARTED are handled whatever the sender.
        /// </summary>
        protected virtual void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            if (sender is Inventory)
            {
                switch (message)
                {
                    case Message.ADDED:
                    {
                        IUserInventoryItem addedItem = parameters[0] as IUserInventoryItem;
                        int desiredIndex = (int) parameters[1];
                        // Items with storeToInventory false get no slot, but the layout refresh
                        // below still runs for them.
                        if (addedItem.inventoryData.storeToInventory)
                        {
                            if (addedItem.inventoryData.isEquipment)
                            {
                                this.AssignPassiveToSlot(addedItem);
                            }
                            else
                            {
                                IUserDevice device =  addedItem.transform.GetComponent<IUserDevice>();
                                // The side is resolved as follows. If the item's own device is
                                // alive, its side wins. Otherwise the default is Left when the
                                // left device is active and Right when it is not, and then
                                // whichever device carries the added item, or an item whose proxy
                                // is the added item, overrides that. Example: the left device is
                                // active, but the right device's item has proxy == addedItem, so
                                // the result is Right.
                                Side side;
                                if (!device.IsDestroyed())
                                {
                                    side = device.side;
                                }
                                else
                                {
                                    side = this._activeUser.leftDevice.active ? Side.Left : Side.Right;
                                    var item = this._activeUser.leftDevice.gameObject.GetComponent<IUserInventoryItem>();
                                    if (item == addedItem || (item != null && item.inventoryData.proxy == addedItem))
                                        side = Side.Left;
                                    else
                                    {
                                        item = this._activeUser.rightDevice.gameObject.GetComponent<IUserInventoryItem>();
                                        if (item == addedItem || (item != null && item.inventoryData.proxy == addedItem))
                                            side = Side.Right;
                                    }
                                }
                                
                                this.AssignToSlot(addedItem, side, desiredIndex);

                                if (!this.locked)
                                {
                                    TryToShowLenaHowToOpenInventoryDialog();
                                }

                                // The sound plays for every non-equipment item that is stored,
                                // even when AssignToSlot finds no slot.
                                this._audioSource.Play();
                            }
                        }

                        // The layout is stretched now and again one frame later through
                        // DelayedRebuild.
                        UIStretchToParent.PropagateToChildren(this.transform);
                        base.StartCoroutine(this.DelayedRebuild());

                        break;
                    }

                    case Message.REMOVED:
                    {
                        IUserInventoryItem removedItem = parameters[0] as IUserInventoryItem;
                        // Only equipment is cleared here, from the first passive slot whose item
                        // has the same name. Active slots are unlinked in DoRelease.
                        if (removedItem.inventoryData.isEquipment)
                        {
                            for (int i = 0; i < this._passiveItemsSlots.Length; i++)
                            {
                                if (this._passiveItemsSlots[i].linkedItem != null &&
                                    (this._passiveItemsSlots[i].linkedItem.inventoryData.inventoryItemName ==
                                     removedItem.inventoryData.inventoryItemName))
                                {
                                    this._passiveItemsSlots[i].AssignItem(null);
                                    break;
                                }
                            }
                        }

                        UIStretchToParent.PropagateToChildren(this.transform);
                        base.StartCoroutine(this.DelayedRebuild());
                        break;
                    }
                }
            }
            else if (message == Message.UPDATE_INVENTORY_QUANTITY)
            {
                IUserInventoryItem item = parameters[0] as IUserInventoryItem;
                // When no active slot links the item, FirstOrDefault yields null. The quantity
                // update runs only when IsDestroyed reports false for the result.
                var slot = this._slots.FirstOrDefault(x => x.linkedItem == item);
                if (!slot.IsDestroyed())
                {
                    slot.UpdateQuantity();
                }
            }
            else if (message == Message.ACTIVITY_STARTED)
            {
                // Unlocks for any sender, including when _unlockAfterInit was false.
                this.locked = false;
            }
        }

        private class MessageData
        {
            public MonoBehaviour      sender;
            public string             message;
            public object[]           parameters;
        }

        /// <summary>
        /// Does nothing if the HUD has no help panel. VR and VRStaff users get the "_VR" dialog and
        /// every other type gets "_Classic"; for example, a VRStaff user starts
        /// "inventoryHasItems_VR".
        /// </summary>
        public static void TryToShowLenaHowToOpenInventoryDialog()
        {
            var lenaHUD = UserHUD.instance.GetHUDPanel<UserHelpHUD>();
            if (!lenaHUD.IsDestroyed())
            {
                if (NotifyManager.instance.activeUser.userType == UserType.VR ||
                    NotifyManager.instance.activeUser.userType == UserType.VRStaff)
                {
                    lenaHUD.StartDialog(UserHelpHUD.UNIQUE_PROMPTS,
                                        $"{HAS_INVENTORY_ITEM_HUD_DIALOG_NAME}_VR");
                }
                else
                {
                    lenaHUD.StartDialog(UserHelpHUD.UNIQUE_PROMPTS,
                                        $"{HAS_INVENTORY_ITEM_HUD_DIALOG_NAME}_Classic");
                }
            }
        }

        /// <summary>
        /// Same selection as the open-inventory dialog, using the store dialog name.
        /// OnUserDeviceChanged calls it when a storable Destroy-behaviour item is replaced in a
        /// hand without having been stored.
        /// </summary>
        public static void TryToShowLenaHowToStoreToInventoryDialog()
        {
            var lenaHUD = UserHUD.instance.GetHUDPanel<UserHelpHUD>();
            if (!lenaHUD.IsDestroyed())
            {
                if (NotifyManager.instance.activeUser.userType == UserType.VR ||
                    NotifyManager.instance.activeUser.userType == UserType.VRStaff)
                {
                    lenaHUD.StartDialog(UserHelpHUD.UNIQUE_PROMPTS,
                                        $"{STORE_ITEM_HUD_DIALOG_NAME}_VR");
                }
                else
                {
                    lenaHUD.StartDialog(UserHelpHUD.UNIQUE_PROMPTS,
                                        $"{STORE_ITEM_HUD_DIALOG_NAME}_Classic");
                }
            }
        }

        /// <summary>
        /// Acts only when the outgoing device carries an IUserInventoryItem. A switch to
        /// DeviceDefault means the hand became empty, so the hand's slot is released through
        /// DoRelease. For any other new device, an unstored KeepPriority item is sent to the first
        /// free active slot through ProcessSlotIndex, which adds it to the inventory at that index.
        /// </summary>
        protected virtual void OnUserDeviceChanged(IUserDevice oldDevice, IUserDevice newDevice)
        {
            if (oldDevice.transform.TryGetComponent<IUserInventoryItem>(out var inventoryItem))
            {
                if (newDevice is DeviceDefault)
                {
                    var side = oldDevice.side;

                    this.DoRelease(inventoryItem, side);
                }
                else
                {
                    if (inventoryItem.inventoryData.storeBehaviour == StoreBehaviour.Destroy &&
                        !inventoryItem.inventoryData.storedInsideInventory &&
                        inventoryItem.inventoryData.storeToInventory)
                    {
                        TryToShowLenaHowToStoreToInventoryDialog();
                    }
                    else if (inventoryItem.inventoryData.storeBehaviour == StoreBehaviour.KeepPriority && !inventoryItem.inventoryData.storedInsideInventory)
                    {
                        for (int i = 0; i < this._slots.Length; i++)
                        {
                            if (this._slots[i].linkedItem.IsDestroyed())
                            {
                                this.ProcessSlotIndex(i, oldDevice);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a request for slot index on behalf of device. desiredIndexAlreadyExists ends up
        /// true exactly when this call issues inventory.Add, which later arrives as an ADDED
        /// message. When it is false, the slot's contents decide the action: a held slot is stored
        /// back, an unheld filled slot is taken into a hand, and an empty slot receives the
        /// device's item moved from another slot. Example: the left hand holds slot 1
        /// (_currentSlots[Left] == 1) and its item is already stored, so no Add is issued and
        /// ReleaseObjectFromSlot(1, Left) runs.
        /// </summary>
        protected virtual void ProcessSlotIndex(int index, IUserDevice device)
        {
            if (index > -1)
            {
                bool desiredIndexAlreadyExists = false;
                int foundEItemIndex = -1;
                if (index < this._slots.Length)
                {
                    if (this._slots[index].linkedItem.IsDestroyed())
                    {
                        if (device.gameObject.TryGetComponent<IUserInventoryItem>(out var inventoryItem))
                        {
                            // The proxy stands in for the device's item, so it is the proxy that
                            // is searched for and added.
                            if (inventoryItem.inventoryData.proxy != null)
                            {
                                inventoryItem = inventoryItem.inventoryData.proxy;
                            }

                            desiredIndexAlreadyExists = true;
                            for (int j = 0; j < this._slots.Length; j++)
                            {
                                if (this._slots[j].linkedItem == inventoryItem)
                                {
                                    foundEItemIndex = j;
                                    desiredIndexAlreadyExists = false;
                                    break;
                                }
                            }
                        }

                        if (desiredIndexAlreadyExists)
                        {
                            this._activeUser.inventory.Add(inventoryItem, index);
                        }
                    }
                    else
                    {
                        // The target slot is taken, so an unstored held item goes to the first
                        // empty slot instead, and index moves to that slot.
                        if (device.gameObject.TryGetComponent<IUserInventoryItem>(out var inventoryItem) &&
                            !inventoryItem.inventoryData.storedInsideInventory)
                        {
                            for (int j = 0; j < this._slots.Length; j++)
                            {
                                if (this._slots[j].linkedItem.IsDestroyed())
                                {
                                    index                        = j;
                                    desiredIndexAlreadyExists = true;
                                    this._activeUser.inventory.Add(inventoryItem, index);
                                    
                                    break;
                                }
                            }
                        }
                    }
                }

                if (!desiredIndexAlreadyExists)
                {
                    if (!this._slots[index].linkedItem.IsDestroyed())
                    {
                        // The slot is held when either hand's current index equals it. In that
                        // case the item goes back into the inventory for that hand rather than
                        // being grabbed.
                        if (this._currentSlots[Side.Left] == index || this._currentSlots[Side.Right] == index)
                        {
                            this.ReleaseObjectFromSlot(index,
                                                       this._currentSlots[Side.Left] == index ? Side.Left : Side.Right);
                        }
                        else
                        {
                            this.TakeObjectFromSlot(index);
                        }

                        UIStretchToParent.PropagateToChildren(this.transform);
                    }
                    else if (foundEItemIndex != index && foundEItemIndex > -1)
                    {
                        // The device's item sits in another slot. After SwapTo, the target slot
                        // becomes that hand's current slot and is immediately stored back.
                        this._slots[foundEItemIndex].SwapTo(this._slots[index]);

                        this._currentSlots[device.side] = index;

                        this.ReleaseObjectFromSlot(index, device.side);

                        UIStretchToParent.PropagateToChildren(this.transform);
                    }
                }
            }
        }

        /// <summary>
        /// Empty by default. The AsyncInit handlers call it with the clicked active slot's array
        /// index.
        /// </summary>
        protected virtual void OnClickSlot(int index)
        {
        }

        /// <summary>
        /// Chooses a hand to receive an item. The first pass looks for an empty hand (a
        /// DeviceDefault device) whose input is active, preferring right. The fallback takes any
        /// empty hand, again right first. Classic users never get Left. It returns null when
        /// neither hand is empty. Example: a VR user has a tool in the right hand and an inactive
        /// empty left hand, so the first pass finds nothing and the fallback returns Left.
        /// </summary>
        protected virtual Side? GetItemGrabSide()
        {
            Side? right = null;

            var leftDevice  = this._activeUser.GetDevice(Side.Left) as DeviceDefault;
            var rightDevice = this._activeUser.GetDevice(Side.Right) as DeviceDefault;

            if (this._activeUser.userType == UserType.Classic)
                leftDevice = null;

            if (rightDevice != null && this._activeUser.input.right.active)
                right = Side.Right;
            else if (leftDevice != null && this._activeUser.input.left.active)
                right = Side.Left;

            if (right == null)
            {
                if (rightDevice != null)
                    right = Side.Right;
                else if (leftDevice != null)
                    right = Side.Left;
            }

            return right;
        }

        protected string GetDeviceName(IUserInventoryItem userInventoryItem)
        {
            // A fixed placeholder label, returned when there is no item; otherwise the item's
            // inventoryItemName is used as the slot label.
            string deviceName = "Pas d'outil en main";
            if (userInventoryItem != null)
            {
                deviceName = userInventoryItem.inventoryData.inventoryItemName;
            }
            return deviceName;
        }

        #region Inventory Data

        /// <summary>
        /// Puts the item linked to slotID back into the inventory on behalf of the given hand.
        /// storingToInventory stays raised for the whole call, because DoRelease checks it: while
        /// it is set, a release hides the item and marks the slot Missing, and the item is not
        /// removed from the inventory. The flag is cleared at the end.
        /// </summary>
        protected void ReleaseObjectFromSlot(int slotID, Side side)
        {
            this._audioSource.Play();

            var userInventoryItem = this._slots[slotID].linkedItem;
            this._slots[slotID].linkedItem.inventoryData.storingToInventory = true;
            bool release = true;
            // Stayinhand applies once. The behaviour becomes Destroy, the hand's slot is released
            // directly through DoRelease, and the grab-release path below is skipped.
            if (userInventoryItem.inventoryData.storeBehaviour == StoreBehaviour.Stayinhand)
            {
                release = false;
                userInventoryItem.inventoryData.storeBehaviour = StoreBehaviour.Destroy;
                this.DoRelease(userInventoryItem, side);
            }

            // An IUserInventoryItemActions component takes precedence. Otherwise the grabable's
            // StoreOrRelease is used, and then a plain user Release when there is no grab target.
            if (this._slots[slotID].linkedItem.gameObject.TryGetComponent<IUserInventoryItemActions>(out var actions))
            {
                actions.StoreToInventory();
            }
            else if (release)
            {
                var targetGrabable = this._slots[slotID].linkedItem.gameObject.GetComponent<ITargetGrabable>();
                if (!targetGrabable.IsDestroyed())
                {
                    targetGrabable.grabable.StoreOrRelease(targetGrabable);
                }
                else
                {
                    this._activeUser.Release(this._slots[slotID].linkedItem.gameObject);
                }
            }

            // Colliders are switched off so that the stored item no longer takes part in
            // interaction.
            if (this._slots[slotID].linkedItem.transform.TryGetComponent<ITargetInteractive>(out var interactive))
                interactive.SetColliderActive(false, false);

            userInventoryItem.inventoryData.storingToInventory = false;
        }

        /// <summary>
        /// Does nothing when the item is null or the hand has no current slot. While storing, the
        /// slot keeps its item, shrunk to zero scale and marked Missing, so it can be taken again.
        /// Otherwise the slot is emptied, unlinked and the item is removed from the inventory.
        /// Either way the hand's current slot becomes -1.
        /// </summary>
        private void DoRelease(IUserInventoryItem userInventoryItem, Side side)
        {
            int currentSlot = this._currentSlots[side];
            if (userInventoryItem != null && currentSlot > -1)
            {
                if (userInventoryItem.inventoryData.storingToInventory)
                {
                    this._slots[currentSlot].linkedItem.gameObject.transform.localScale = Vector3.zero;
                    this._slots[currentSlot].SetSelectionState(SelectionState.Missing, string.Empty, false, false);
                }
                else
                {
                    this._slots[currentSlot].SetSelectionState(SelectionState.Empty, string.Empty, false, false);
                    this._slots[currentSlot].linkedItem.inventoryData.storedInsideInventory = false;
                    this._activeUser.inventory.Remove(userInventoryItem);
                    this._slots[currentSlot].AssignItem(null);
                }

                this._currentSlots[side] = -1;
            }
        }

        /// <summary>
        /// If a slot already links the item, that slot becomes the hand's current slot and nothing
        /// else changes. Otherwise only the desired index is used, and only when it is empty and no
        /// other slot links the item. The result is null when no slot was chosen, for example when
        /// the desired slot holds a different item.
        /// </summary>
        private UserInventorySlot AssignToSlot(IUserInventoryItem userInventoryItem, Side side, int desiredSlotIndex)
        {
            UserInventorySlot activeSlot = null;
            for (int i = 0; i < this._slots.Length; i++)
            {
                if (this._slots[i].linkedItem == userInventoryItem)
                {
                    activeSlot           = this._slots[i];
                    this._currentSlots[side] = activeSlot.ID;
                    break;
                }
                else
                {
                    if (i == desiredSlotIndex && this._slots[i].linkedItem.IsDestroyed() && !this._slots.Any(x => x.linkedItem == userInventoryItem))
                    {
                        activeSlot               = this._slots[i];
                        this._currentSlots[side] = activeSlot.ID;

                        activeSlot.AssignItem(userInventoryItem);

                        // Ordinary items leave the hand at once and are stored. KeepPriority items
                        // stay in the hand, and their slot shows Selected with the hand's flag
                        // lit; two-handed items light both flags. Example: Left with a one-handed
                        // item passes true, false.
                        if (!userInventoryItem.inventoryData.isEquipment && userInventoryItem.inventoryData.storeBehaviour != StoreBehaviour.KeepPriority)
                        {
                            this.ReleaseObjectFromSlot(i, side);
                        }
                        else
                        {
                            this._slots[i].SetSelectionState(SelectionState.Selected, this.GetDeviceName(userInventoryItem),
                                                             side == Side.Left || userInventoryItem.inventoryData.isTwoHanded,
                                                             side == Side.Right || userInventoryItem.inventoryData.isTwoHanded);
                        }

                        // Set to Destroy so that KeepPriority and other behaviours apply only to
                        // this first assignment.
                        userInventoryItem.inventoryData.storeBehaviour = StoreBehaviour.Destroy;

                        break;
                    }
                }
            }

            return activeSlot;
        }

        /// <summary>
        /// Names are deduplicated. If a passive slot already holds an item with the same name, that
        /// slot is returned without reassigning it. Otherwise the item goes into the first empty
        /// slot. The result is null when every slot is taken.
        /// </summary>
        private UserClassicPassiveInventorySlot AssignPassiveToSlot(IUserInventoryItem userInventoryItem)
        {
            UserClassicPassiveInventorySlot activeSlot = null;
            bool alreadyExists = false;
            for (int i = 0; i < this._passiveItemsSlots.Length; i++)
            {
                if (this._passiveItemsSlots[i].linkedItem != null &&
                    this._passiveItemsSlots[i].linkedItem.inventoryData.inventoryItemName ==
                    userInventoryItem.inventoryData.inventoryItemName)
                {
                    activeSlot = this._passiveItemsSlots[i];
                    alreadyExists = true;
                    break;
                }
            }

            if (!alreadyExists)
            {
                for (int i = 0; i < this._passiveItemsSlots.Length; i++)
                {
                    if (this._passiveItemsSlots[i].linkedItem.IsDestroyed())
                    {
                        activeSlot = this._passiveItemsSlots[i];
                        activeSlot.AssignItem(userInventoryItem);

                        break;
                    }
                }
            }

            return activeSlot;
        }

        private void TakeObjectFromSlot(int slotID)
        {
            UserInventorySlot activeSlot = this._slots[slotID];

            // The receiving hand comes from GetItemGrabSide. When it returns null, nothing is
            // taken.
            var nullableSide = this.GetItemGrabSide();
            if (nullableSide.HasValue)
            {
                // The chosen hand already has a current slot and holds a device other than
                // DeviceDefault. Its item must go back into its own slot first. If that device
                // carries no inventory item, or no slot links it, the take is abandoned by
                // clearing the side.
                if (this._currentSlots[nullableSide.Value] != -1 &&
                    (this._activeUser.GetDevice(nullableSide.Value) as DeviceDefault).IsDestroyed())
                {
                    if (!this._activeUser.GetDevice(nullableSide.Value).gameObject
                            .TryGetComponent<IUserInventoryItem>(out var inventoryItem))
                    {
                        nullableSide = null;
                    }
                    else
                    {
                        var slot = this._slots.FirstOrDefault(x => x.linkedItem == inventoryItem);
                        if (slot.IsDestroyed())
                        {
                            nullableSide = null;
                        }
                        else
                        {
                            this.ReleaseObjectFromSlot(slot.ID, nullableSide.Value);
                        }
                    }
                }

                if (nullableSide.HasValue)
                {
                    this._audioSource.Play();

                    var hand = this._activeUser.GetHand(nullableSide.Value);
                    if (hand != null)
                    {
                        // Moves the item to the hand with identity rotation. Scale is restored to
                        // one, undoing the zero scale that DoRelease applies while storing.
                        activeSlot.linkedItem.gameObject.transform.SetPositionAndRotation(hand.transform.position,
                                                                                          Quaternion.identity);

                        activeSlot.linkedItem.gameObject.transform.localScale = Vector3.one;
                    }

                    if (this._slots[slotID].linkedItem.gameObject.TryGetComponent<IUserInventoryItemActions>(out var actions))
                    {
                        actions.GrabFromInventory(nullableSide.Value);
                    }
                    else
                    {
                        var targetGrabable = activeSlot.linkedItem.gameObject.GetComponent<ITargetGrabable>();
                        if (!targetGrabable.IsDestroyed())
                        {
                            targetGrabable.grabable.Grab(targetGrabable, nullableSide.Value, this._activeUser, false);
                            targetGrabable.grabable.Complete();
                        }
                        else
                        {
                            var go = this._activeUser.Grab(nullableSide.Value, activeSlot.linkedItem.gameObject, true);

                            go.transform.parent        = hand.transform;
                            go.transform.localPosition = Vector3.zero;
                        }
                    }

                    // The hand now owns this slot. The last argument of SetSelectionState differs
                    // from AssignToSlot's Selected call, which leaves it out.
                    this._currentSlots[nullableSide.Value] = slotID;

                    activeSlot.SetSelectionState(SelectionState.Selected, activeSlot.linkedItem.inventoryData.inventoryItemName,
                                                 nullableSide.Value == Side.Left || activeSlot.linkedItem.inventoryData.isTwoHanded,
                                                 nullableSide.Value == Side.Right || activeSlot.linkedItem.inventoryData.isTwoHanded,
                                                 true);
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns null when no active or passive slot links an item, so an empty inventory writes
        /// nothing. Otherwise it writes leftID and rightID (-1 for an empty hand), plus linkedItems
        /// and linkedPassiveItems. Each entry records the slot index, item name, quantity, runtime
        /// type name, and the replayId of every IReplayable component on the item's object.
        /// </summary>
        public override JSONNode SaveToJSON()
        {
            JSONNode node = null;
            
            bool hasObjects = false;
            for (int i = 0; i < this._slots.Length; i++)
            {
                if (!this._slots[i].linkedItem.IsDestroyed())
                {
                    hasObjects = true;
                    break;
                }
            }

            if (!hasObjects)
            {
                for (int i = 0; i < this._passiveItemsSlots.Length; i++)
                {
                    if (!this._passiveItemsSlots[i].linkedItem.IsDestroyed())
                    {
                        hasObjects = true;
                        break;
                    }
                }
            }
            
            if (hasObjects)
            {
                if (node == null)
                {
                    node = this.CreateDummySaveNode();
                }

                node["leftID"].AsInt  = this._currentSlots[Side.Left];
                node["rightID"].AsInt = this._currentSlots[Side.Right];

                var items = node["linkedItems"].AsArray;

                for (int i = 0; i < this._slots.Length; i++)
                {
                    if (!this._slots[i].linkedItem.IsDestroyed())
                    {
                        JSONClass n = items["item"].AsObject;
                        n["index"].AsInt    = i;
                        n["name"]           = this._slots[i].linkedItem.inventoryData.inventoryItemName;
                        n["quantity"].AsInt = this._slots[i].linkedItem.inventoryData.quantity;
                        n["type"]           = this._slots[i].linkedItem.GetType().Name;

                        var children = n["replayIDs"].AsArray;
                        foreach (var replayable in this._slots[i].linkedItem.gameObject.GetComponents<IReplayable>())
                        {
                            children["ID"] = replayable.replayId;
                        }
                    }
                }

                var passiveItems = node["linkedPassiveItems"].AsArray;

                for (int i = 0; i < this._passiveItemsSlots.Length; i++)
                {
                    if (!this._passiveItemsSlots[i].linkedItem.IsDestroyed())
                    {
                        JSONClass n = passiveItems["item"].AsObject;
                        n["index"].AsInt    = i;
                        n["name"]           = this._passiveItemsSlots[i].linkedItem.inventoryData.inventoryItemName;
                        n["quantity"].AsInt = this._passiveItemsSlots[i].linkedItem.inventoryData.quantity;
                        n["type"]           = this._passiveItemsSlots[i].linkedItem.GetType().Name;
                        
                        var children = n["replayIDs"].AsArray;
                        foreach (var replayable in this._passiveItemsSlots[i].linkedItem.gameObject.GetComponents<IReplayable>())
                        {
                            children["ID"] = replayable.replayId;
                        }
                    }
                }
            }
            else
            {
                Debug.Log("The inventory is null, it will not be saved");
            }

            return node;
        }

        /// <summary>
        /// Re-adds items through the user's inventory at their saved indices, which goes through
        /// OnMessage ADDED. Quantity is set before each Add. For active items, the inner loop stops
        /// at the first replay ID that resolves to a component, even when that component has no
        /// inventory item. For passive items, every resolving ID with an inventory item is added.
        /// </summary>
        public override void LoadFromJSON(JSONNode node)
        {
            base.LoadFromJSON(node);

            var items = node["linkedItems"].AsArray;
            for (int i = 0; i < items.count; i++)
            {
                var item = items[i].AsObject;
                var replayableIDs = item["replayIDs"].AsArray;
                for (int j = 0; j < replayableIDs.count; j++)
                {
                    string replayableID = replayableIDs[j];

                    if (!string.IsNullOrEmpty(replayableID))
                    {
                        var replayComponent = ReplayManager.instance.GetReplayComponent(replayableID);
                        if (replayComponent != null)
                        {
                            if (!replayComponent.TryGetComponent<IUserInventoryItem>(out var itemToAdd))
                            {
                                break;
                            }

                            itemToAdd.inventoryData.quantity = item["quantity"].AsInt;

                            int index = item["index"].AsInt;
                            NotifyManager.instance.activeUser.inventory.Add(itemToAdd, index);

                            break;
                        }
                        else
                        {
                            Debug.LogErrorFormat(this.gameObject,
                                                 "Unable to find the replayable {0} with replayID={1}", item["name"], replayableID);
                        }
                    }
                }
            }

            var passiveItems = node["linkedPassiveItems"].AsArray;

            for (int i = 0; i < passiveItems.count; i++)
            {
                var item          = passiveItems[i].AsObject;
                var replayableIDs = item["replayIDs"].AsArray;
                for (int j = 0; j < replayableIDs.count; j++)
                {
                    string replayableID = replayableIDs[j];

                    if (!string.IsNullOrEmpty(replayableID))
                    {
                        var replayComponent = ReplayManager.instance.GetReplayComponent(replayableID);
                        if (replayComponent != null)
                        {
                            if (replayComponent.TryGetComponent<IUserInventoryItem>(out var itemToAdd))
                            {
                                itemToAdd.inventoryData.quantity = item["quantity"].AsInt;

                                int index = item["index"].AsInt;
                                NotifyManager.instance.activeUser.inventory.Add(itemToAdd, index);
                            }
                        }
                        else
                        {
                            Debug.LogErrorFormat(this.gameObject,
                                                 "Unable to find the replayable {0} with replayID={1}", item["name"], replayableID);
                        }
                    }
                }
            }

            // leftID and rightID fall back to -1 when missing, which skips them. A saved held slot
            // is replayed through ProcessSlotIndex with the matching device to restore what each
            // hand held.
            int leftID = node["leftID"].GetInt(-1);
            if (leftID >= 0)
            {
                this.ProcessSlotIndex(leftID, NotifyManager.instance.activeUser.leftDevice);
            }

            int rightID = node["rightID"].GetInt(-1);
            if (rightID >= 0)
            {
                this.ProcessSlotIndex(rightID, NotifyManager.instance.activeUser.rightDevice);
            }

            base.StartCoroutine(this.DelayedRebuild());
        }

        /// <summary>
        /// Reapplies the stretch one frame after the caller's change, in addition to the immediate
        /// PropagateToChildren calls made elsewhere.
        /// </summary>
        private IEnumerator DelayedRebuild()
        {
            yield return null;
            UIStretchToParent.PropagateToChildren(this.transform);
        }
    }
}
