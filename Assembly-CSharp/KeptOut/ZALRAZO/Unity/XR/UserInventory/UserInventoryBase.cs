/*
 * Mirrors the active user's inventory into a VR panel of slot widgets: regular items go to
 * `_slots` and equipment goes to `_passiveItemsSlots`. The panel listens to NotifyManager messages
 * and holds them in a queue while the license lock is engaged or async init has not finished. The
 * queue is replayed in arrival order when the license unlocks. `_currentSlots` records which slot
 * each hand is using. `ProcessSlotIndex`, `TakeObjectFromSlot`, `ReleaseObjectFromSlot` and
 * `DoRelease` move items between hands and slots and keep that record in step. `SaveToJSON` and
 * `LoadFromJSON` persist the slot contents and hand selections by replay ID.
 */
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Utils.JSON;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.License;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR.UserInventory
{
    /// <summary>
    /// Subclasses supply slot click handling through `OnClickSlot` and may override the message,
    /// lock and slot-index hooks.
    /// </summary>
    public abstract class UserInventoryBase : ReplayableBase
    {
        /// <summary>
        /// One `OnMessage` call, captured with its arguments so it can be replayed later.
        /// </summary>
        private class MessageData
        {
            public MonoBehaviour sender;
            public string message;
            public object[] parameters;
        }

        /// <summary>
        /// Per hand, the index of the slot whose item that hand is using, or -1 for none. Both keys
        /// exist from the start, so indexing by Left or Right never throws. `DoRelease` resets an
        /// entry to -1, and the assign, take and swap paths set it.
        /// </summary>
        protected Dictionary<Side, int> _currentSlots = new Dictionary<Side, int>()
        {
            {Side.Left, -1},
            {Side.Right, -1}
        };

        /// <summary>
        /// Slot widgets for regular items; each slot's position in this array is the index passed
        /// to its `Init` and used in saves.
        /// </summary>
        [SerializeField, Required]
        protected UserInventorySlot[] _slots;

        protected IUser _activeUser;
        protected AudioSource _audioSource;

        /// <summary>
        /// Engaged lock state makes `OnMessage` queue messages; its unlock callback drains that
        /// queue.
        /// </summary>
        protected IPassLockable _passLockable;
        [SerializeField, Required]
        protected GameObject _passLockScreen;

        /// <summary>
        /// Slot widgets for equipment items. They are matched by item name rather than by
        /// reference.
        /// </summary>
        [SerializeField, Required]
        protected UserClassicPassiveInventorySlot[] _passiveItemsSlots;

        protected Canvas _canvas;
        protected CanvasGroup _canvasGroup;
        protected UnityEngine.EventSystems.BaseRaycaster _raycaster;

        /// <summary>
        /// FIFO of messages received while locked or not yet initialised; drained only by
        /// `OnUnlockLicense`.
        /// </summary>
        private Queue<MessageData> _pendingMessages = new Queue<MessageData>();
        /// <summary>
        /// Set to false on "activity_started" and to true on "activity_system_initialized"; nothing
        /// here reads it.
        /// </summary>
        public bool locked { get; set; }

        public override string asyncInitFamily => "003_XR_UI";

        public override void Awake()
        {
            base.Awake();

            // Canvas, group and raycaster are looked up once here, and the panel starts hidden
            // only when a Canvas is found.
            _canvas = GetComponentInChildren<Canvas>();
            _canvasGroup = GetComponentInChildren<CanvasGroup>();
            _raycaster = GetComponentInChildren<UnityEngine.EventSystems.BaseRaycaster>();
            if (_canvas != null)
                UIExtensions.HideElement(_canvasGroup, _canvas, _raycaster);
        }

        public override IEnumerator AsyncInit()
        {
            // Defers the rest of initialisation by one frame.
            yield return null;

            _passLockable = GetComponent<IPassLockable>();

            // Links the lock callbacks when a live IPassLockable is found; otherwise the lock
            // screen is shown at once.
            if (!_passLockable.IsDestroyed())
                _passLockable.Link(OnLockLicense, OnUnlockLicense);
            else
                OnLockLicense();

          

            _activeUser = NotifyManager.instance.activeUser;

            //Initialise all slots
            for (int i = 0; i < _slots.Length; i++)
            {
                _slots[i].Init(i);
                // Copies the loop variable so each click handler keeps its own slot index instead
                // of the final value of i.
                var index = i;
                var local = this;
                // Only slots of type Inventory react to clicks; other slot types are initialised
                // but get no handler.
                if (_slots[i].slotType == SlotType.Inventory)
                    _slots[i].OnClick += () => { local.OnClickSlot(index); };
            }
            
            //Initialise all passive slots
            for (int i = 0; i < _passiveItemsSlots.Length; i++)
                _passiveItemsSlots[i].Init(i);

            _audioSource = GetComponent<AudioSource>();

            // Subscribes before `base.AsyncInit` completes; messages arriving until
            // `asyncInitDone` is true are queued by `OnMessage`.
            NotifyManager.instance.OnMessage += OnMessage;
            UIStretchToParent.PropagateToChildren(transform);

            yield return base.AsyncInit();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Only unsubscribes when the manager still exists, so the manager is never reached for
            // after it is gone.
            if (NotifyManager.isInstantiated)
                NotifyManager.instance.OnMessage -= OnMessage;
        }

        /// <summary>
        /// Handles inventory and device messages; parameters are cast by position without checks,
        /// so each message name expects a fixed argument layout.
        /// </summary>
        protected virtual void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            //if license is not unlocked or this object is not fully ready to receive message
            //store the message until license allow the action (unlocked) or asyncInit has been done
            if (_passLockable == null || _passLockable.lockState || !asyncInitDone)
            {
                // Stores the call as-is; `OnUnlockLicense` feeds it back through this same method
                // later.
                var data = new MessageData() { sender = sender, message = message, parameters = parameters };
                _pendingMessages.Enqueue(data);
                return;
            }

            // "added" and "removed" are handled only when they come from an Inventory; the
            // dispatch below runs for any sender.
            if (sender is Inventory)
            {
                if (message == "added")
                {
                    var item = parameters[0] as IUserInventoryItem;
                    // For "added", `parameters[1]` is the slot index chosen by the inventory; a
                    // non-int there throws on this cast.
                    var slotIndex = (int)parameters[1];

                    // Items that are not stored to the inventory get no slot, only the layout
                    // refresh.
                    if (item.inventoryData.storeToInventory)
                    {
                        if (item.inventoryData.isEquipment)
                        {
                            AssignPassiveToSlot(item);
                        }
                        else
                        {
                            // Default hand is left when the left device is active, else right. A
                            // hand holding the item itself, or an item whose proxy is this item,
                            // overrides it, and the left hand is checked first.
                            var side = _activeUser.leftDevice.active ? Side.Left : Side.Right;

                            var leftHold = _activeUser.leftDevice.gameObject.GetComponent<IUserInventoryItem>();
                            // && binds tighter than ||, so this reads: held item is the item, or
                            // held item exists and its proxy is the item.
                            if (leftHold == item || leftHold != null && leftHold.inventoryData.proxy == item)
                                side = Side.Left;
                            else
                            {
                                var rightHold = _activeUser.rightDevice.gameObject.GetComponent<IUserInventoryItem>();
                                if (rightHold == item || rightHold != null && rightHold.inventoryData.proxy == item)
                                    side = Side.Right;
                            }

                            // If the desired slot is taken, `AssignToSlot` returns null and
                            // changes nothing, but the sound still plays.
                            AssignToSlot(item, side, slotIndex);
                            _audioSource.Play();
                        }
                    }

                    UIStretchToParent.PropagateToChildren(transform);
                }
                else if (message == "removed")
                {
                    var item = parameters[0] as IUserInventoryItem;
                    // Only equipment is cleared here; the first passive slot whose item has the
                    // same name is emptied. Regular slots are emptied in `DoRelease` instead.
                    if (item.inventoryData.isEquipment)
                    {
                        for (int i = 0; i < _passiveItemsSlots.Length; i++)
                        {
                            if (_passiveItemsSlots[i].linkedItem != null && _passiveItemsSlots[i].linkedItem.inventoryData.inventoryItemName == item.inventoryData.inventoryItemName)
                            {
                                _passiveItemsSlots[i].AssignItem(null);
                                break;
                            }
                        }
                    }

                    UIStretchToParent.PropagateToChildren(transform);
                }
            }

            if (message == "release")
            {
                // For "release", `parameters[0]` is the releasing device; its own side selects the
                // entry of `_currentSlots` to clear.
                var device = parameters[0] as IUserDevice;
                var userInventoryItem = device.transform.GetComponent<IUserInventoryItem>();
                var side = device.side;

                DoRelease(userInventoryItem, side);
            }
            else if (message == "update_inventory_quantity")
            {
                var userInventoryItem = parameters[0] as IUserInventoryItem;
                // Refreshes the quantity label of the slot holding this exact item; nothing
                // happens when no slot holds it.
                var slot = _slots.FirstOrDefault(x => x.linkedItem == userInventoryItem);
                if (slot != null)
                    slot.UpdateQuantity();
            }
            else if (message == "grab")
            {
                if (parameters.Length > 0 && parameters[0] is IUserDevice)
                {
                    var device = parameters[0] as IUserDevice;

                    var userInventoryItem = device.transform.GetComponent<IUserInventoryItem>();
                    // Only items that stay in hand while stored and are not already stored are
                    // auto-placed on grab.
                    if (userInventoryItem != null &&
                        userInventoryItem.inventoryData.storeBehaviour == StoreBehaviour.StoredAndNotReleased
                        && !userInventoryItem.inventoryData.storedInsideInventory
                       )
                    {
                        // Puts the item in the first empty slot, in array order; with no empty
                        // slot nothing happens.
                        for (int i = 0; i < _slots.Length; i++)
                        {
                            if (_slots[i].linkedItem == null)
                            {
                                ProcessSlotIndex(i, device);
                                break;
                            }
                        }
                    }
                }
            }
            else if (message == "activity_started")
            {
                locked = false;
            }
            else if (message == "activity_system_initialized")
            {
                locked = true;
            }
        }

        protected virtual void OnUnlockLicense()
        {
            // Hides the lock screen, then replays queued messages in the order they arrived.
            _passLockScreen.SetActive(false);

            //Process all pending message
            while (_pendingMessages.Count > 0)
            {
                var data = _pendingMessages.Dequeue();
                // Replay goes through the same gating; a message still blocked at this point is
                // queued again.
                OnMessage(data.sender, data.message, data.parameters);
            }

            UIStretchToParent.PropagateToChildren(transform);
        }

        protected virtual void OnLockLicense()
        {
            _passLockScreen.SetActive(true);

            UIStretchToParent.PropagateToChildren(transform);
        }

        /// <summary>
        /// Resolves a request on slot `index` for `device`. An empty slot with a new held item adds
        /// that item to the user inventory at this index. An occupied slot is taken or stored back.
        /// An empty slot while the held item sits in another slot moves the item into this one.
        /// </summary>
        protected virtual void ProcessSlotIndex(int index, IUserDevice device)
        {
            if (index > -1)
            {
                // `shouldPath` true means the held item goes into the inventory as new; `tryID` is
                // the slot already holding it, or -1.
                var shouldPath = false;
                var tryID = -1;
                if (index < _slots.Length && _slots[index].linkedItem == null)
                {
                    var item = device.gameObject.GetComponent<IUserInventoryItem>();
                    if(item != null)
                    {
                        // A proxy stands in for the held item, so the proxy is what gets matched
                        // against slots and added.
                        if (item.inventoryData.proxy != null)
                            item = item.inventoryData.proxy;

                        shouldPath = true;
                        for (int i = 0; i < _slots.Length; i++)
                        {
                            if (_slots[i].linkedItem == item)
                            {
                                tryID = i;
                                shouldPath = false;
                                break;
                            }
                        }
                    }

                    // The inventory is only asked here; the slot is filled later by the "added"
                    // message through `AssignToSlot`.
                    if (shouldPath)
                        _activeUser.inventory.Add(item, index);
                }

                if (!shouldPath)
                {
                    if (_slots[index].linkedItem != null)
                    {
                        // A slot that either hand is currently using has its item stored back; any
                        // other occupied slot is taken into a hand.
                        if (_currentSlots[Side.Left] == index || _currentSlots[Side.Right] == index)
                        {
                            ReleaseObjectFromSlot(index);
                        }
                        else
                        {
                            TakeObjectFromSlot(index);
                        }

                        UIStretchToParent.PropagateToChildren(transform);
                    }
                    else if (tryID != index && tryID > -1)
                    {
                        // Example: the item is in slot 2 and the hand targets empty slot 5, so
                        // tryID is 2. The item swaps into 5 and the hand's entry becomes 5, then
                        // the item is stored back.
                        _slots[tryID].SwapTo(_slots[index]);
                        _currentSlots[device.side] = index;

                        ReleaseObjectFromSlot(index);

                        UIStretchToParent.PropagateToChildren(transform);
                    }
                }
            }
        }
        /// <summary>
        /// Click hook for Inventory-type slots; empty here, so clicks do nothing unless a subclass
        /// overrides it.
        /// </summary>
        protected virtual void OnClickSlot(int index)
        {

        }


        /// <summary>
        /// Picks the hand for taking an item. The first choice is an active DeviceDefault hand,
        /// right before left. Next comes any DeviceDefault hand, again right first. The result is
        /// null only when neither hand is a DeviceDefault.
        /// </summary>
        protected virtual Side? GetItemGrabSide()
        {
            Side? side = null;

            var leftDeviceDefault = _activeUser.GetDevice(Side.Left) as DeviceDefault;
            var rightDeviceDefault = _activeUser.GetDevice(Side.Right) as DeviceDefault;


            if (rightDeviceDefault != null)
            {
                // Activity of the input side is checked only when that hand's device is a
                // DeviceDefault.
                if (_activeUser.input.right.active)
                {
                    side = Side.Right;
                }
            }

            if (side == null)
            {
                if (leftDeviceDefault != null)
                {
                    if (_activeUser.input.left.active)
                    {
                        side = Side.Left;
                    }
                }
            }

            if (side == null)
            {//When not in activity and no hand is hover the maintenance pass,
             //the previous check never give result
             //so we need to other method, piority is given to the right hand (right has no paramater for this case)
                if (rightDeviceDefault != null)
                {
                    // Fallback ignores input state entirely.
                    side = Side.Right;
                }
                else if (leftDeviceDefault != null)
                {
                    side = Side.Left;
                }
            }

            return side;
        }


        /// <summary>
        /// Returns the item's inventory name, or a fixed placeholder label when no item is given.
        /// </summary>
        protected string GetDeviceName(IUserInventoryItem userInventoryItem)
        {
            var itemName = "Pas d'outil en main";

            if (userInventoryItem != null)
                itemName = userInventoryItem.inventoryData.inventoryItemName;

            return itemName;
        }

        /// <summary>
        /// Stores the item in slot `slotID` back into the inventory while leaving the slot linked
        /// to it. The slot must be occupied, since its item is read without a null check.
        /// </summary>
        protected void ReleaseObjectFromSlot(int slotID)
        {
            _audioSource.Play();
            var item = _slots[slotID].linkedItem;
            // While this flag is true, `DoRelease` hides the item and unselects the slot instead
            // of removing the item from the inventory.
            _slots[slotID].linkedItem.inventoryData.storingToInventory = true;

            // A StoredAndReleased item is switched to NotStored and released through the left-hand
            // entry, whatever hand holds it.
            if (item.inventoryData.storeBehaviour == StoreBehaviour.StoredAndReleased)
            {
                item.inventoryData.storeBehaviour = StoreBehaviour.NotStored;
                DoRelease(item, Side.Left);
            }

            var gameObject = _slots[slotID].linkedItem.gameObject;

            // Release priority: the item's own inventory actions, then IHandheld.Release, then the
            // user's generic Release.
            var handHeld = gameObject.GetComponent<IHandheld>();
            var userInventoryItemActions = gameObject.GetComponent<IUserInventoryItemActions>();
            if (userInventoryItemActions != null)
            {
                userInventoryItemActions.StoreToInventory();
            }
            else if (handHeld != null)
            {
                handHeld.Release();
            }
            else
            {
                _activeUser.Release(_slots[slotID].linkedItem.gameObject);
            }

            // Cleared after the release calls so only releases made during them count as storing.
            item.inventoryData.storingToInventory = false;
        }

        /// <summary>
        /// Ends the use of whichever slot `side` points to. No-op when the item is null or that
        /// side has no current slot. The slot's own linked item is the one acted on, not the
        /// argument.
        /// </summary>
        private void DoRelease(IUserInventoryItem userInventoryItem, Side side)
        {
            var slotID = _currentSlots[side];

            if (userInventoryItem != null && slotID > -1)
            {
                if (userInventoryItem.inventoryData.storingToInventory)
                {
                    // Storing hides the object by zero scale; `TakeObjectFromSlot` restores scale
                    // one when it is taken again.
                    _slots[slotID].linkedItem.gameObject.transform.localScale = Vector3.zero;
                    _slots[slotID].SetSelectionState(SelectionState.Unselected);
                }
                else
                {
                    // A plain drop removes the item from the inventory and empties the slot.
                    _slots[slotID].SetSelectionState(SelectionState.SelectionCancel);
                    _slots[slotID].linkedItem.inventoryData.storedInsideInventory = false;
                    _activeUser.inventory.Remove(userInventoryItem);
                    _slots[slotID].AssignItem(null);
                }
                
                // Runs for both branches, so after any effective release the hand uses no slot.
                _currentSlots[side] = -1;
            }
        }

        /// <summary>
        /// Places an item in slot `desiredSlotIndex` or finds it already placed. Returns the slot,
        /// or null when the item is not already placed and the desired slot is taken or out of
        /// range; in that case `_currentSlots` is unchanged.
        /// </summary>
        private UserInventorySlot AssignToSlot(IUserInventoryItem userInventoryItem, Side side, int desiredSlotIndex)
        {

            UserInventorySlot slot = null;
            for (int i = 0; i < _slots.Length; i++)
            {
                // An item already in any slot keeps that slot; only the hand's entry is updated.
                if (_slots[i].linkedItem == userInventoryItem)
                {
                    slot = _slots[i];
                    _currentSlots[side] = slot.ID;
                    break;
                }
                else if (i == desiredSlotIndex && _slots[i].linkedItem == null && !_slots.Any(x => x.linkedItem == userInventoryItem))
                {
                    slot = _slots[i];
                    _currentSlots[side] = slot.ID; /* We indicate here in what slot we are, it is the state of the inventory */

                    slot.AssignItem(userInventoryItem);
                    // Regular items not of kind StoredAndNotReleased go straight back into
                    // storage. Others stay in hand and show as selected, with both hand markers
                    // lit for two-handed items.
                    if (!userInventoryItem.inventoryData.isEquipment && userInventoryItem.inventoryData.storeBehaviour != StoreBehaviour.StoredAndNotReleased)
                    {
                        ReleaseObjectFromSlot(i);
                    }
                    else
                    {
                        slot.SetSelectionState(SelectionState.Selected, GetDeviceName(userInventoryItem), side == Side.Left || userInventoryItem.inventoryData.isTwoHanded, side == Side.Right || userInventoryItem.inventoryData.isTwoHanded, false);
                    }

                    break;
                }
            }

            return slot;
        }

        /// <summary>
        /// Returns the passive slot holding an item with the same name, without reassigning it.
        /// Otherwise fills the first empty passive slot. Returns null when none is free.
        /// </summary>
        private UserClassicPassiveInventorySlot AssignPassiveToSlot(IUserInventoryItem userInventoryItem)
        {
            UserClassicPassiveInventorySlot slot = null;

            bool linkFounded = false;
            for (int i = 0; i < _passiveItemsSlots.Length; i++)
            {
                if (_passiveItemsSlots[i].linkedItem != null && _passiveItemsSlots[i].linkedItem.inventoryData.inventoryItemName == userInventoryItem.inventoryData.inventoryItemName)
                {
                    slot = _passiveItemsSlots[i];
                    linkFounded = true;
                    break;
                }
            }

            if (!linkFounded)
            {
                for (int i = 0; i < _passiveItemsSlots.Length; i++)
                {
                    if (_passiveItemsSlots[i].linkedItem == null)
                    {
                        slot = _passiveItemsSlots[i];
                        slot.AssignItem(userInventoryItem);
                        break;
                    }
                }
            }

            return slot;
        }

        private void TakeObjectFromSlot(int slotID)
        {
            var userInventorySlot = _slots[slotID];
            // Returns null when neither hand is a DeviceDefault, and then nothing is taken.
            var side = GetItemGrabSide(); /* Where the inventory pass was used */
            if (side != null)
            {
                var deviceSlotID = _currentSlots[side.Value];

                var deviceDefault = _activeUser.GetDevice(side.Value) as DeviceDefault;
                // When the chosen hand already uses a slot and its device is not a DeviceDefault,
                // whatever it holds must be stored first.
                if (deviceSlotID != -1 && deviceDefault == null)
                {
                    var handheldItem = _activeUser.GetDevice(side.Value).gameObject.GetComponent<IUserInventoryItem>();
                    // Aborts when the hand holds no inventory item or that item is in no slot.
                    if (handheldItem == null)
                        side = null;

                    if (side != null)
                    {
                        var slot = _slots.FirstOrDefault(x => x.linkedItem == handheldItem);
                        if (slot == null)
                            side = null;

                        if (side != null)
                            ReleaseObjectFromSlot(slot.ID);
                    }
                }

                if (side != null)
                {
                    _audioSource.Play();

                    var hand = _activeUser.GetHand(side.Value);
                    // Moves the item to the hand with identity rotation and unit scale, undoing
                    // the zero scale set when it was stored.
                    userInventorySlot.linkedItem.transform.position = hand.transform.position;
                    userInventorySlot.linkedItem.transform.rotation = Quaternion.identity;
                    userInventorySlot.linkedItem.transform.localScale = Vector3.one;

                    var handHeld = userInventorySlot.linkedItem.gameObject.GetComponent<IHandheld>();
                    // Grab priority mirrors release: item actions, then IHandheld, then the user's
                    // generic Grab.
                    var userInventoryItemActions = _slots[slotID].linkedItem.gameObject.GetComponent<IUserInventoryItemActions>();

                    if (userInventoryItemActions != null)
                    {
                        userInventoryItemActions.GrabFromInventory(side.Value);
                    }
                    else if (handHeld != null)
                    {
                        handHeld.Grab(side.Value, _activeUser);
                    }
                    else
                    {
                        _activeUser.Grab(side.Value, userInventorySlot.linkedItem.gameObject);
                    }


                    _currentSlots[side.Value] = slotID;
                    // The final argument is true here and false in `AssignToSlot`.
                    userInventorySlot.SetSelectionState(SelectionState.Selected,
                                                        userInventorySlot.linkedItem.inventoryData.inventoryItemName,
                                                        side == Side.Left || userInventorySlot.linkedItem.inventoryData.isTwoHanded,
                                                        side == Side.Right || userInventorySlot.linkedItem.inventoryData.isTwoHanded, 
                                                        true
                                                        );
                }
            }
        }

        /// <summary>
        /// Returns null and logs when no slot of either kind holds a live item, so an empty
        /// inventory writes no save node.
        /// </summary>
        public override JSONNode SaveToJSON()
        {
            JSONNode baseNode = null;

            bool hasItems = false;
            for (int i = 0; i < _slots.Length; i++)
            {
                // `IsDestroyed` is called on possibly empty slots, so an empty slot counts as
                // having no item here.
                if (!_slots[i].linkedItem.IsDestroyed())
                {
                    hasItems = true;
                    break;
                }
            }

            if (!hasItems)
            {
                for (int i = 0; i < _passiveItemsSlots.Length; i++)
                {
                    if (!_passiveItemsSlots[i].linkedItem.IsDestroyed())
                    {
                        hasItems = true;
                        break;
                    }
                }
            }

            if (hasItems)
            {
                if (baseNode == null)
                    baseNode = CreateDummySaveNode();

                // Saves each hand's current slot index, -1 for none, for `LoadFromJSON` to
                // restore.
                baseNode["leftID"].AsInt = _currentSlots[Side.Left];
                baseNode["rightID"].AsInt = _currentSlots[Side.Right];
                JSONNode linkedItems = baseNode["linkedItems"].AsArray;
                for (int i = 0; i < _slots.Length; i++)
                {
                    if (!_slots[i].linkedItem.IsDestroyed())
                    {
                        var itemNode = linkedItems["item"].AsObject;
                        itemNode["index"].AsInt = i;
                        itemNode["name"] = _slots[i].linkedItem.inventoryData.inventoryItemName;
                        itemNode["quantity"].AsInt = _slots[i].linkedItem.inventoryData.quantity;
                        // Each entry records the slot index, name, quantity, runtime type name and
                        // replay ID; an empty replay ID is written when the object has no
                        // IReplayable.
                        itemNode["type"] = _slots[i].linkedItem.GetType().Name;
                        var replayable = _slots[i].linkedItem.gameObject.GetComponent<IReplayable>();
                        itemNode["replayID"] = replayable != null ? replayable.replayId : string.Empty;
                    }
                }

                var passiveItems = baseNode["linkedPassiveItems"].AsArray;
                for (int i = 0; i < _passiveItemsSlots.Length; i++)
                {
                    if (!_passiveItemsSlots[i].linkedItem.IsDestroyed())
                    {
                        var passiveNode = passiveItems["item"].AsObject;
                        passiveNode["index"].AsInt = i;
                        passiveNode["name"] = _passiveItemsSlots[i].linkedItem.inventoryData.inventoryItemName;
                        passiveNode["quantity"].AsInt = _passiveItemsSlots[i].linkedItem.inventoryData.quantity;
                        passiveNode["type"] = _passiveItemsSlots[i].linkedItem.GetType().Name;
                        var replayable = _passiveItemsSlots[i].linkedItem.gameObject.GetComponent<IReplayable>();
                        passiveNode["replayID"] = replayable != null ? replayable.replayId : string.Empty;
                    }
                }
            }
            else
            {
                Debug.Log("The inventory is null, it will not be saved");
            }

            return baseNode;
        }

        /// <summary>
        /// Restores items by replay ID in saved order, regular then passive, then restores each
        /// hand's slot.
        /// </summary>
        public override void LoadFromJSON(JSONNode node)
        {
            base.LoadFromJSON(node);

            JSONNode linkedItems = node["linkedItems"].AsArray;
            for (int i = 0; i < linkedItems.count; i++)
            {
                var itemNode = linkedItems[i].AsObject;
                // Entries with an empty replay ID, or an ID the ReplayManager cannot resolve, are
                // logged and skipped.
                string replayID = itemNode["replayID"];
                if (!string.IsNullOrEmpty(replayID))
                {
                    var obj = ReplayManager.instance.GetReplayObject(replayID);
                    if (obj != null)
                    {
                        var userInventoryItem = obj.GetComponent<IUserInventoryItem>();
                        if (userInventoryItem != null)
                        {
                            // Quantity is set before the add, so the inventory receives the item
                            // with its saved amount.
                            userInventoryItem.inventoryData.quantity = itemNode["quantity"].AsInt;
                            int index = itemNode["index"].AsInt;
                            // Adds through the inventory at the saved index; the slot itself is
                            // filled by the resulting "added" message.
                            NotifyManager.instance.activeUser.inventory.Add(userInventoryItem, index);
                        }
                    }
                    else
                        Debug.LogErrorFormat(gameObject, "Unable to find the replayable {0} with replayID={1}", itemNode["name"], replayID);
                }
                else
                    Debug.LogErrorFormat(gameObject, "The replayID of object {0} is empty", itemNode["name"]);
            }

            JSONNode linkedPassiveItems = node["linkedPassiveItems"].AsArray;
            for (int i = 0; i < linkedPassiveItems.count; i++)
            {
                var itemNode = linkedPassiveItems[i].AsObject;
                string replayID = itemNode["replayID"];
                if (!string.IsNullOrEmpty(replayID))
                {
                    var obj = ReplayManager.instance.GetReplayObject(replayID);
                    if (obj != null)
                    {
                        var userInventoryItem = obj.GetComponent<IUserInventoryItem>();
                        if (userInventoryItem != null)
                        {
                            userInventoryItem.inventoryData.quantity = itemNode["quantity"].AsInt;
                            int index = itemNode["index"].AsInt;
                            // Passive entries go through the same inventory add, with the saved
                            // passive slot index as the index.
                            NotifyManager.instance.activeUser.inventory.Add(userInventoryItem, index);
                        }
                    }
                    else
                        Debug.LogErrorFormat(gameObject, "Unable to find the replayable {0} with replayID={1}", itemNode["name"], replayID);
                }
                else
                    Debug.LogErrorFormat(gameObject, "The replayID of object {0} is empty", itemNode["name"]);
            }

            // A missing key gives -1, and the hand is left as is.
            var leftIndex = node["leftID"].GetInt(-1);
            // Runs the slot logic with that hand's device; an occupied slot no hand is using is
            // taken into a hand.
            if (leftIndex >= 0)
                ProcessSlotIndex(leftIndex, NotifyManager.instance.activeUser.leftDevice);

            var rightIndex = node["rightID"].GetInt(-1);
            if (rightIndex >= 0)
                ProcessSlotIndex(rightIndex, NotifyManager.instance.activeUser.rightDevice);

             // The layout refresh is delayed one frame after loading.
             StartCoroutine(DelayedRebuild());
        }


        /// <summary>
        /// Waits one frame, then re-stretches the UI children to their parents.
        /// </summary>
        IEnumerator DelayedRebuild()
        {
            yield return null;
            
            UIStretchToParent.PropagateToChildren(transform);
        }
    }
}
