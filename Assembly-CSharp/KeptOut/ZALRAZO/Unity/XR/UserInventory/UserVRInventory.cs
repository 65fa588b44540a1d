/*
 * Drives a VR inventory panel that rides on one hand controller and is opened, moved to the other
 * hand or closed by button presses. AsyncInit caches the count text wrappers, runs the base
 * initialization and finds the left and right DeviceInteractive components. It then places a
 * quantity indicator in front of each hand and leaves the panel scaled to zero and hidden. Each
 * frame Update refreshes the item counts and asks CheckInputsForDisplay which hand should host the
 * panel, checking the right hand first; if one should, it reparents the panel there and plays
 * ShowSequence. The three DOTween animations share _currentSequence, and each one kills the
 * previous sequence before it starts.
 */
using ZALRAZO.Unity.EventSystems;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.XR.web;
using DG.Tweening;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UE = UnityEngine;

namespace ZALRAZO.Unity.XR.UserInventory
{
    public class UserVRInventory : UserInventoryBase
    {
        #region fields

        [SerializeField, Required]
        private Transform _passiveQuantityTextTransform;
        [SerializeField, Required]
        private Transform _handheldQuantityTextTransform;

        [SerializeField, Required]
        private Image _handheldCategoryButton;
        [SerializeField, Required]
        private GameObject _handheldCategoryContent;

        [SerializeField, Required]
        private Image _equipmentCategoryButton;
        [SerializeField, Required]
        private GameObject _equipmentCategoryContent;

        [SerializeField, Required]
        private Transform _leftQuantityIndicator;
        [SerializeField, Required]
        private Transform _rightQuantityIndicator;

        private Collider _collider;
        private DeviceInteractive _leftDeviceInteractive;
        private DeviceInteractive _rightDeviceInteractive;

        /// <summary>
        /// The hand currently hosting the panel. It is set when the panel opens or moves and reset
        /// to null when the same hand toggles it closed.
        /// </summary>
        private Side? _currentDisplayedSide;
        /// <summary>
        /// The single running DOTween sequence. The completion and kill callbacks clear it so that
        /// a later animation does not kill a finished one.
        /// </summary>
        private Sequence _currentSequence;

        /// <summary>
        /// One per hand; each wraps the text and image children of that hand's quantity indicator.
        /// </summary>
        private ConsumableInformation _leftConsumableInformation;
        private ConsumableInformation _rightConsumableInformation;
        #endregion fields

        #region properties
        public ITextMeshProUGUI_Wrapper passiveQuantity { get; private set; }
        public ITextMeshProUGUI_Wrapper handheldQuantity { get; private set; }
        #endregion properties

        #region IAsyncInit

        #region IAsyncInitalizable
        /// <summary>
        /// The count texts are fetched and zeroed before the base initialization is awaited; the
        /// code after the yield needs _activeUser to be available.
        /// </summary>
        public override IEnumerator AsyncInit()
        {
            _collider = GetComponentInChildren<Collider>();

            passiveQuantity = _passiveQuantityTextTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            passiveQuantity.text = "0";
            handheldQuantity = _handheldQuantityTextTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            handheldQuantity.text = "0";

            yield return base.AsyncInit();

            // Devices with any other side value are ignored, and if several share a side the last
            // one found wins.
            DeviceInteractive[] deviceInteractives = _activeUser.transform.GetComponentsInChildren<DeviceInteractive>();

            foreach (DeviceInteractive deviceInteractive in deviceInteractives)
            {
                if (deviceInteractive.side == Side.left)
                {
                    _leftDeviceInteractive = deviceInteractive;
                }
                else if (deviceInteractive.side == Side.right)
                {
                    _rightDeviceInteractive = deviceInteractive;
                }
            }
            //set the indicators infront of the controllers
            _leftQuantityIndicator.SetParent(_activeUser.GetHand(Side.left).transform);
            // The offsets in hand-local space mirror each other on x (+0.045 for the left hand,
            // -0.045 for the right), and both indicators are tilted 30 degrees about x.
            _leftQuantityIndicator.localPosition = new Vector3(0.045f, -0.026f, -0.067f);
            _leftQuantityIndicator.localEulerAngles = new Vector3(30, 0, 0);
            _leftQuantityIndicator.localScale = Vector3.one;

            _rightQuantityIndicator.SetParent(_activeUser.GetHand(Side.right).transform);
            _rightQuantityIndicator.localPosition = new Vector3(-0.045f, -0.026f, -0.067f);
            _rightQuantityIndicator.localEulerAngles = new Vector3(30, 0, 0);
            _rightQuantityIndicator.localScale = Vector3.one;

            // Built before the indicators are deactivated; the constructor reaches its children by
            // child index.
            _leftConsumableInformation = new ConsumableInformation(_leftQuantityIndicator.gameObject);
            _rightConsumableInformation = new ConsumableInformation(_rightQuantityIndicator.gameObject);
            //set indicators to inactive
            _leftQuantityIndicator.gameObject.SetActive(false);
            _rightQuantityIndicator.gameObject.SetActive(false);

            // Opens on the handheld tab, which also starts the category animation. The panel then
            // collapses to scale zero and is hidden.
            OnClickHandheldCategory();
            transform.localScale = Vector3.zero;
            UIExtensions.HideElement(_canvasGroup, _canvas, _raycaster);

            // The collider is turned back on only when ShowSequence completes, so the closed panel
            // cannot be hit by raycasts.
            _collider.enabled = false;
        }
        #endregion IAsyncInitalizable
        #endregion IAsyncInit

        #region UserInventoryBase
        protected override void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            base.OnMessage(sender, message, parameters);

            // Grabbing an item closes the panel after the base class has handled the message.
            if (message == "grab")
            {
                HideSequence();
            }
        }

        /// <summary>
        /// Works only with a WorldInputModule; under any other input module the click is ignored.
        /// </summary>
        protected override void OnClickSlot(int index)
        {
            if (EventSystem.current.currentInputModule is WorldInputModule)
            {
                foreach (KeyValuePair<int, WorldEventData> keyValuePair in (EventSystem.current.currentInputModule as WorldInputModule).GetWorldEventDatas())
                {
                    // Picks the first pointer whose current raycast hit this panel's raycaster and
                    // whose user is not a CollaborativeUser.
                    if (keyValuePair.Value.pointerCurrentRaycast.module == _raycaster && (keyValuePair.Value.activeUser is CollaborativeUser) == false)
                    {
                        IUserDevice device;
                        // The right device is chosen when its pointer ID matches the event's; any
                        // other pointer is treated as the left device.
                        if (keyValuePair.Value.activeUser.rightDevice.input.pointerId == keyValuePair.Value.pointerId)
                        {
                            device = keyValuePair.Value.activeUser.rightDevice;
                        }
                        else
                        {
                            device = keyValuePair.Value.activeUser.leftDevice;
                        }
                        ProcessSlotIndex(index, device);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the hand opposite the one holding the panel, and only if that hand's input is
        /// active. Example: panel on the left hand and right input active gives right; otherwise
        /// the result is null. It reads _currentDisplayedSide.Value, so it expects a hand to be
        /// set.
        /// </summary>
        protected override Side? GetItemGrabSide()
        {
            Side? side = null;

            if (_activeUser.input.right.active && _currentDisplayedSide.Value == Side.left)
            {
                side = Side.right;
            }
            else if (_activeUser.input.left.active && _currentDisplayedSide.Value == Side.right)
            {
                side = Side.left;
            }

            return side;
        }
        #endregion UserInventoryBase

        #region Unity Monobehaviour
        private void Update()
        {
            // Runs only after initialization, while unlocked and once the global initializer has
            // finished.
            if (asyncInitDone && locked == false && AsyncInitializerManager.instance.needInit == false)
            {
                // The counts are recomputed every frame as the number of slots that have a linked
                // item.
                handheldQuantity.text = (_slots.Where(x => x.linkedItem != null).Count()).ToString();
                passiveQuantity.text = (_passiveItemsSlots.Where(x => x.linkedItem != null).Count()).ToString();

                Transform targetHand = CheckInputsForDisplay(_activeUser.input.right, Side.right, _rightDeviceInteractive);

                // The right hand has priority. The left hand is also checked when the right one
                // returns null, which includes the frame in which the right hand toggled the panel
                // closed.
                if (targetHand == null)
                {//if no events has been made on the right side, then we can check for the left side
                    targetHand = CheckInputsForDisplay(_activeUser.input.left, Side.left, _leftDeviceInteractive);
                }

                if (targetHand != null)
                {
                    // Runs on every open and on every move to the other hand, so the show
                    // animation restarts from the panel's current pose under its new parent.
                    transform.SetParent(targetHand);
                    ShowSequence();
                }
                //manage consumable indicators
                if (_currentSlots[Side.left] > -1)
                {
                    _leftQuantityIndicator.gameObject.SetActive(_slots[_currentSlots[Side.left]].linkedItem.inventoryData.quantity > 0);
                    _leftConsumableInformation.UpdateData(_slots[_currentSlots[Side.left]]);
                }
                else
                {
                    _leftQuantityIndicator.gameObject.SetActive(false);
                }

                if (_currentSlots[Side.right] > -1)
                {
                    _rightQuantityIndicator.gameObject.SetActive(_slots[_currentSlots[Side.right]].linkedItem.inventoryData.quantity > 0);
                    _rightConsumableInformation.UpdateData(_slots[_currentSlots[Side.right]]);
                }
                else
                {
                    _rightQuantityIndicator.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Decides which buttons open the panel. A CaveUser on classicController uses
        /// secondaryButton or stickDown; a CaveUser on any other mapping uses midlleFinger alone;
        /// every other user uses secondaryButton, stickDown or gripButton. It returns the hand
        /// transform only when the panel opens or moves, and returns null when nothing is pressed
        /// or the panel toggles closed.
        /// </summary>
        private Transform CheckInputsForDisplay(IControllerInput input, Side side, DeviceInteractive deviceInteractive)
        {
            Transform targetTransform = null;
            bool displayButtonDown;
            if (_activeUser is CaveUser)
            {
                if (_activeUser.input.mapping == Mapping.classicController)
                {
                    displayButtonDown = input.buttonDown.Contains(ButtonID.secondaryButton) == true || input.buttonDown.Contains(ButtonID.stickDown) == true;
                }
                else
                {
                    displayButtonDown = input.buttonDown.Contains(ButtonID.midlleFinger) == true;
                }
            }
            else
            {
                displayButtonDown = input.buttonDown.Contains(ButtonID.secondaryButton) == true || input.buttonDown.Contains(ButtonID.stickDown) == true || input.buttonDown.Contains(ButtonID.gripButton) == true;
            }

            if (displayButtonDown == true)
            {
                // _canvas.enabled serves as the open flag. Opening disables the hand's device,
                // interaction, ray and grab visuals so the hand carrying the panel cannot point or
                // grab.
                if (_canvas.enabled == false)
                {
                    _currentDisplayedSide = side;
                    UIExtensions.ShowElement(_canvasGroup, _canvas, _raycaster);
                    targetTransform = _activeUser.GetHand(side).transform;
                    _activeUser.GetDevice(side).active = false;
                    deviceInteractive.active = false;
                    _activeUser.SetRayVisible(side, false);
                    _activeUser.SetGrabVisible(side, false);
                }
                else
                {
                    // Pressing on the other hand while the panel is open moves it over, turning the
                    // first hand's device back on and the new hand's off.
                    if (_currentDisplayedSide != side)
                    {
                        if (_currentDisplayedSide.HasValue)
                        {
                            Side previousSide = _currentDisplayedSide.Value;
                            _activeUser.GetDevice(previousSide).active = true;
                            (previousSide == Side.left ? _leftDeviceInteractive : _rightDeviceInteractive).active = true;
                            // Visibility is restored from the user's useClick and useGrab settings
                            // rather than being forced on.
                            _activeUser.SetRayVisible(previousSide, _activeUser.useClick);
                            _activeUser.SetGrabVisible(previousSide, _activeUser.useGrab);
                        }
                        targetTransform = _activeUser.GetHand(side).transform;
                        _currentDisplayedSide = side;
                        _activeUser.GetDevice(side).active = false;
                        deviceInteractive.active = false;
                        _activeUser.SetRayVisible(side, false);
                        _activeUser.SetGrabVisible(side, false);
                    }
                    else//toggle
                    {
                        // Pressing the same hand again closes the panel. The null return keeps
                        // Update from reparenting the panel or replaying the show animation.
                        _currentDisplayedSide = null;
                        _activeUser.GetDevice(side).active = true;
                        deviceInteractive.active = true;
                        _activeUser.SetRayVisible(side, _activeUser.useClick);
                        _activeUser.SetGrabVisible(side, _activeUser.useGrab);
                        HideSequence();
                    }
                }
            }
            return targetTransform;
        }
        #endregion Unity Monobehaviour

        #region Callback
        /// <summary>
        /// Button callbacks: each shows one content root, hides the other and highlights the
        /// matching button.
        /// </summary>
        public void OnClickHandheldCategory()
        {
            _handheldCategoryContent.gameObject.SetActive(true);
            _equipmentCategoryContent.gameObject.SetActive(false);
            CategoryButtonSequence(_handheldCategoryButton, _equipmentCategoryButton);
        }

        public void OnClickEquipmentCategory()
        {
            _handheldCategoryContent.gameObject.SetActive(false);
            _equipmentCategoryContent.gameObject.SetActive(true);
            CategoryButtonSequence(_equipmentCategoryButton, _handheldCategoryButton);
        }
        #endregion Callback

        #region DOTween Animations
        /// <summary>
        /// Over 1 second, tints the chosen button to the green (0.36, 1, 0.46), fades the other
        /// button to white and shakes the chosen button's scale. OnComplete snaps the final colours
        /// and scale; OnKill restores only the scale, so colours stay wherever the tween stopped.
        /// </summary>
        private void CategoryButtonSequence(Image categoryToActivate, Image categoryToDeactivate)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Kill(false);
            }

            UIStretchToParent.PropagateToChildren(transform, null);

            Sequence currentSequence = DOTween.Sequence();
            currentSequence.Join(categoryToActivate.DOColor(new Color(0.36f, 1.0f, 0.46f), 1).SetEase(Ease.OutQuint));
            currentSequence.Join(categoryToDeactivate.DOColor(Color.white, 1).SetEase(Ease.OutQuint));

            currentSequence.Join(categoryToActivate.transform.DOShakeScale(1, 0.25f, 5));

            currentSequence.OnComplete(() =>
            {
                categoryToDeactivate.color = Color.white;
                categoryToActivate.color = new Color(0.36f, 1.0f, 0.46f);
                categoryToActivate.transform.localScale = Vector3.one;
                _currentSequence = null;
                UIStretchToParent.PropagateToChildren(transform, null);
            });
            currentSequence.OnKill(() =>
            {
                categoryToActivate.transform.localScale = Vector3.one;
                _currentSequence = null;
            });

            _currentSequence = currentSequence;
        }

        /// <summary>
        /// The target local pose depends on the user type. A ViveUser gets 0.15 forward on z with a
        /// 65-degree tilt, a CaveUser gets 0.18 up on y with a 20-degree tilt, and any other user
        /// gets 0.18 up with no tilt. The panel moves, rotates and scales to 1 over 0.5 seconds.
        /// </summary>
        private void ShowSequence()
        {
            if (_currentSequence != null)
            {
                _currentSequence.Kill(false);
            }

            // The canvas is shown at once so the panel is visible while it grows from zero.
            UIExtensions.ShowElement(_canvasGroup, _canvas, _raycaster);

            UIStretchToParent.PropagateToChildren(transform, null);

            Sequence currentSequence = DOTween.Sequence();

            Vector3 targetPosition;
            Vector3 targetEulerAngles;

            if (_activeUser is ViveUser)
            {
                targetPosition = new Vector3(0, 0, 0.15f);
                targetEulerAngles = new Vector3(65f, 0, 0);
            }
            else if (_activeUser is CaveUser)
            {
                targetPosition = new Vector3(0, 0.18f, 0);
                targetEulerAngles = new Vector3(20f, 0, 0);
            }
            else
            {
                targetPosition = new Vector3(0, 0.18f, 0);
                targetEulerAngles = Vector3.zero;
            }

            currentSequence.Join(transform.DOLocalMove(targetPosition, 0.5f).SetEase(Ease.OutQuint));
            currentSequence.Join(transform.DOLocalRotate(targetEulerAngles, 0.5f).SetEase(Ease.OutQuint));
            currentSequence.Join(transform.DOScale(1, 0.5f).SetEase(Ease.OutBounce));

            // The collider is enabled only here. If the sequence is killed, the panel still snaps
            // to the target pose, but the collider keeps its current state.
            currentSequence.OnComplete(() =>
            {
                _collider.enabled = true;
                _currentSequence = null;
                transform.localScale = Vector3.one;
                transform.localEulerAngles = targetEulerAngles;
                transform.localPosition = targetPosition;

                UIStretchToParent.PropagateToChildren(transform, null);
            });
            currentSequence.OnKill(() =>
            {
                transform.localScale = Vector3.one;
                transform.localEulerAngles = targetEulerAngles;
                transform.localPosition = targetPosition;

                _currentSequence = null;
            });
            _currentSequence = currentSequence;
        }

        /// <summary>
        /// Shrinks the panel to zero over 0.5 seconds. The canvas is hidden when the sequence ends,
        /// or immediately if another animation kills it.
        /// </summary>
        private void HideSequence()
        {
            if (_currentSequence != null)
            {
                _currentSequence.Kill(false);
            }

            UIStretchToParent.PropagateToChildren(transform, null);

            // The collider is disabled before the shrink starts, so the panel cannot be clicked
            // while it disappears.
            _collider.enabled = false;

            Sequence currentSequence = DOTween.Sequence();
            currentSequence.Join(transform.DOScale(0, 0.5f).SetEase(Ease.InBounce));

            currentSequence.OnComplete(() =>
            {
                UIExtensions.HideElement(_canvasGroup, _canvas, _raycaster);
                _collider.enabled = false;
                _currentSequence = null;
                transform.localScale = Vector3.zero;
            });
            currentSequence.OnKill(() =>
            {
                UIExtensions.HideElement(_canvasGroup, _canvas, _raycaster);
                _collider.enabled = false;
                transform.localScale = Vector3.zero;
            });

            _currentSequence = currentSequence;
        }
        #endregion

        #region Consumable Info
        /// <summary>
        /// Relies on a fixed child layout under the indicator: child 0's second child holds the
        /// label, and child 0's first child holds the quantity text and, on its own first child,
        /// the icon image.
        /// </summary>
        class ConsumableInformation
        {
            public GameObject gameObject { get; private set; }

            public ITextMeshProUGUI_Wrapper label { get; private set; }

            public ITextMeshProUGUI_Wrapper quantity { get; private set; }

            public Image image { get; private set; }

            public ConsumableInformation(GameObject gameObject)
            {
                this.gameObject = gameObject;

                label = gameObject.transform.GetChild(0).GetChild(1).GetComponent<ITextMeshProUGUI_Wrapper>();
                quantity = gameObject.transform.GetChild(0).GetChild(0).GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
                image = gameObject.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>();

            }
            /// <summary>
            /// Copies the name, quantity and icon from the slot's linked item; it expects
            /// linkedItem to be set, which Update relies on whenever a hand's slot index is above
            /// -1.
            /// </summary>
            public void UpdateData(UserInventorySlot inventorySlot)
            {
                label.text = inventorySlot.linkedItem.inventoryData.inventoryItemName;
                quantity.text = inventorySlot.linkedItem.inventoryData.quantity.ToString();
                image.sprite = inventorySlot.linkedItem.inventoryData.icon;
            }
        }
        #endregion
    }
}
