/*
 * Runs a VR inventory panel that the user opens by pressing A or B on a controller. The panel is
 * parented to that hand, animated open with DOTween, and closed by pressing the same hand again or
 * by a device change. Each frame LateUpdate counts the filled handheld and passive slots, copies
 * the handheld count onto counters attached to the controller buttons, and shows the quantity of
 * the item held in each hand. While the panel is open, that hand's device, interactive, ray and
 * grab visuals are off; the ray state is cached per side in RayCache so RestoreRayAndDeviceState
 * can put it back on close. AsyncInit must complete first, because most members rely on the user
 * and objects it sets up.
 */
using System.Collections;
using System.Collections.Generic;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Odoo;
using ZALRAZO.Unity.EventSystems;
using ZALRAZO.Unity.Utils;
using ZALRAZO.Unity.XR.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.UserInventory
{
    /// <summary>
    /// Extends UserInventoryBase, from which the slots, _currentSlots, _activeUser, the canvas
    /// members and ProcessSlotIndex used here are inherited.
    /// </summary>
    public class UserVRInventory : UserInventoryBase
    {
        [SerializeField] [Required]
        private Image _handheldCategoryButton;
        [SerializeField] [Required]
        private GameObject _handheldCategoryContent;
        [SerializeField] [Required]
        private Image _equipmentCategoryButton;
        [SerializeField] [Required]
        private GameObject _equipmentCategoryContent;
        [SerializeField] [Required]
        private Transform _passiveQuantityTextTransform;
        [SerializeField] [Required]
        private Transform _handheldQuantityTextTransform;
        
        /// <summary>
        /// Enabled only when the open animation completes, and disabled on init and on close, so it
        /// is active only while the panel is fully open.
        /// </summary>
        private Collider _collider;
        /// <summary>
        /// One tween slot shared by the category, show and hide animations, so starting any of them
        /// kills the one still running.
        /// </summary>
        private Sequence _currentSequence;
        /// <summary>
        /// Hand the panel is displayed on, or null when closed. HideSequence clears it before its
        /// scale-down ends, so the canvas can still be visible while this is null.
        /// </summary>
        private Side? _currentDisplayedSide;
        
        [SerializeField] [Required] 
        private Transform _leftQuantityIndicator;
        private ConsumableInformation _leftConsumableInformation;
        
        [SerializeField] [Required] 
        private Transform _rightQuantityIndicator;
        private ConsumableInformation _rightConsumableInformation;
        
        [SerializeField] [Required]
        private GameObject _inventoryControllerIndicatorPrefab;
        /// <summary>
        /// Counters placed on the left controller's B button and the right controller's A button.
        /// OnOpenXRUserSettingsChanged rebuilds them when the controller models change.
        /// </summary>
        private Transform _leftControllerIndicatorInstance;
        private ITextMeshProUGUI_Wrapper _leftControllerInstanceText;
        private Transform _rightControllerIndicatorInstance;
        private ITextMeshProUGUI_Wrapper _rightControllerInstanceText;

        /// <summary>
        /// Makes the receiver buttons blink while the panel is closed. It is stopped and set to
        /// null when the panel opens, and recreated on each settings change.
        /// </summary>
        private BlinkingElements _blinkingElements;
        
        /// <summary>
        /// Ray visibility to restore for each side when the panel closes.
        /// HandleRayVisibilityBeforeDisplay fills it in, and both sides start as visible.
        /// </summary>
        private readonly Dictionary<Side,RayCache> _rayVisibleStates = new Dictionary<Side, RayCache>()
        {
            {Side.Left, new RayCache(Side.Left)},
            {Side.Right, new RayCache(Side.Right)}
        };
        
        /// <summary>
        /// Filled in AsyncInit from the user's hierarchy. A lookup for a side that had no
        /// DeviceInteractive throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Side, DeviceInteractive> _deviceInteractives = new Dictionary<Side, DeviceInteractive>();
        
        public ITextMeshProUGUI_Wrapper passiveQuantity { get; private set; }
        public ITextMeshProUGUI_Wrapper handheldQuantity { get; private set; }
        /// <summary>
        /// Setting this to true after init, while a side is displayed and the canvas is visible,
        /// starts the close animation. While locked, LateUpdate hides the controller counters every
        /// frame.
        /// </summary>
        public override bool locked
        {
            get => base.locked;
            set
            {
                if (!IGameObjectHelper.IsComponentDestroyed(_leftControllerIndicatorInstance)) _leftControllerIndicatorInstance.gameObject.SetActive(value);
                if (!IGameObjectHelper.IsComponentDestroyed(_rightControllerIndicatorInstance)) _rightControllerIndicatorInstance.gameObject.SetActive(value);
                base.locked = value;
                if (asyncInitDone && value && _currentDisplayedSide != null && _canvasGroup.IsCanvasGroupVisible())
                    HideSequence();
            }
        }

        /// <summary>
        /// The text wrappers are reset to "0" before base initialisation. Everything after the base
        /// call uses _activeUser. Dictionary.Add throws if two DeviceInteractive components report
        /// the same side.
        /// </summary>
        public override IEnumerator AsyncInit()
        {
            _collider = GetComponentInChildren<Collider>();
            passiveQuantity = _passiveQuantityTextTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            passiveQuantity.text = "0";
            handheldQuantity = _handheldQuantityTextTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            handheldQuantity.text = "0";
            yield return base.AsyncInit();
            var deviceInteractivesInHierarchy = _activeUser.transform.GetComponentsInChildren<DeviceInteractive>();
            foreach (var interactive in deviceInteractivesInHierarchy)
            {
                _deviceInteractives.Add(interactive.side,interactive);
            }    
            // Each quantity indicator is attached to its hand with a mirrored X offset (0.045 on
            // the left, -0.045 on the right) and tilted 30 degrees about X.
            _leftQuantityIndicator.SetParent(_activeUser.GetHand(Side.Left).transform);
            _leftQuantityIndicator.localPosition = new Vector3(0.045f, -0.026f, -0.067f);
            _leftQuantityIndicator.localEulerAngles = new Vector3(30, 0, 0);
            _leftQuantityIndicator.localScale = Vector3.one;
            _rightQuantityIndicator.SetParent(_activeUser.GetHand(Side.Right).transform);
            _rightQuantityIndicator.localPosition = new Vector3(-0.045f, -0.026f, -0.067f);
            _rightQuantityIndicator.localEulerAngles = new Vector3(30, 0, 0);
            _rightQuantityIndicator.localScale = Vector3.one;
            _leftConsumableInformation = new ConsumableInformation(_leftQuantityIndicator.gameObject);
            _rightConsumableInformation = new ConsumableInformation(_rightQuantityIndicator.gameObject);
            _leftQuantityIndicator.gameObject.SetActive(false);
            _rightQuantityIndicator.gameObject.SetActive(false);
            // Leaves the panel closed: handheld tab selected, scale zero, canvas hidden and
            // collider off. The direct settings call returns early while asyncInitDone is false;
            // the subscription handles later changes.
            OnClickHandheldCategory();
            transform.localScale = Vector3.zero;
            _canvasGroup.HideElement(_canvas,_raycaster);
            OnOpenXRUserSettingsChanged(null, null);
            GlobalOpenXRUserSettings.OnSettingsChanged += OnOpenXRUserSettingsChanged;
            _collider.enabled = false;
        }

        /// <summary>
        /// Rebuilds the blink set and the controller counters from the current controller models,
        /// stopping any previous blink first. The user's input must be OpenXRInputs for the model
        /// lookups to work.
        /// </summary>
        private void OnOpenXRUserSettingsChanged(string key, object value)
        {
            if (!asyncInitDone) return; 
            OpenXRInputs inputs = _activeUser.input as OpenXRInputs;
            var leftReceiverButton = inputs.leftControllerModel.GetButtonTransform(ButtonID.ButtonB);
            var rightReceiverButton = inputs.rightControllerModel.GetButtonTransform(ButtonID.ButtonA);
            _blinkingElements?.StopBlink();
            _blinkingElements = new BlinkingElements();
            if (leftReceiverButton != null)
            {
                _blinkingElements.AddElement(leftReceiverButton.gameObject, ZALRAZOColors.guidance);
                // A destroyed or never-created counter compares equal to null, so
                // CreateControllerQuantityIndicator instantiates a fresh prefab. Its text is then
                // looked up again and it starts hidden until LateUpdate shows it. A live counter
                // is only re-parented to the new button.
                if (IGameObjectHelper.IsComponentDestroyed(_leftControllerIndicatorInstance))
                {
                    CreateControllerQuantityIndicator(ref _leftControllerIndicatorInstance, leftReceiverButton);
                    if(IGameObjectHelper.IsDestroyed(_leftControllerInstanceText))
                    {
                        _leftControllerInstanceText = _leftControllerIndicatorInstance.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
                    }
                    _leftControllerIndicatorInstance.gameObject.SetActive(false);
                }
                else
                {
                    CreateControllerQuantityIndicator(ref _leftControllerIndicatorInstance, leftReceiverButton);
                }
            }

            if (rightReceiverButton != null)
            {
                _blinkingElements.AddElement(rightReceiverButton.gameObject, ZALRAZOColors.guidance);
                if (IGameObjectHelper.IsComponentDestroyed(_rightControllerIndicatorInstance))
                {
                    CreateControllerQuantityIndicator(ref _rightControllerIndicatorInstance, rightReceiverButton);
                    if(IGameObjectHelper.IsDestroyed( _rightControllerInstanceText))
                    {
                        _rightControllerInstanceText = _rightControllerIndicatorInstance.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
                    }
                    _rightControllerIndicatorInstance.gameObject.SetActive(false);
                }
                else
                {
                    CreateControllerQuantityIndicator(ref _rightControllerIndicatorInstance, rightReceiverButton);
                }    
            }
        }

        /// <summary>
        /// Reuses the given counter or instantiates one under the button. If the button's first
        /// child is named Offset, the counter moves under that child. It then gets a fixed local
        /// pose: no rotation, 0.0025 up, 0.00955 forward and unit scale.
        /// </summary>
        private void CreateControllerQuantityIndicator(ref Transform existingInstance, Transform parent)
        {
            if (existingInstance == null)
            {
                existingInstance = Instantiate(_inventoryControllerIndicatorPrefab, parent).transform;
            }
            else
            {
                existingInstance.SetParent(parent);
            }
                
            Vector3 localPositionOffset = Vector3.zero;
            if (parent.childCount > 0)
            {
                 // Depending on modder version, a "Offset" gameObject is already exist to offset localPosition of controller model button.
                var offsetTransform = parent.GetChild(0);
                if (offsetTransform.name == "Offset")
                {
                    existingInstance.SetParent(offsetTransform);
                }
            }
            existingInstance.localEulerAngles = new Vector3(0f, 0,0);
            existingInstance.localPosition = localPositionOffset + new Vector3(0, 0.0025f, 0.00955f);
            existingInstance.localScale = Vector3.one;
        }

        /// <summary>
        /// Switching to the bare hand keeps the panel open; switching to any other device closes
        /// it.
        /// </summary>
        protected override void OnUserDeviceChanged(IUserDevice oldDevice, IUserDevice newDevice)
        {
            base.OnUserDeviceChanged(oldDevice, newDevice);
            // SetGrabable - If we hide a displayed inventory because of a grab, the device will be an IGrabable. 
            // display again the item.
            if (newDevice is DeviceDefault)
            {
                // If the bare hand replaced a grabbable device while the panel is displayed,
                // OnReleaseDevice is subscribed to that grabable's release.
                if (_currentDisplayedSide != null && oldDevice.transform.TryGetComponent<ITargetGrabable>(out _))
                    oldDevice.transform.GetComponent<ITargetGrabable>().grabable.OnRelease += OnReleaseDevice;

            } else
            {
                // When the new device is on the displayed side, its ray state is cached first, so
                // the restore inside HideSequence uses the new device's setting.
                if (_currentDisplayedSide != null && newDevice.side == _currentDisplayedSide)
                {
                    HandleRayVisibilityBeforeDisplay(newDevice.side);
                }
                HideSequence();
            }
        }

        /// <summary>
        /// After a release, keeps the displayed hand's interactive, ray and grab visuals off and
        /// marks the ray to be shown when the panel closes. It unsubscribes itself, so it runs once
        /// per subscription, and needs _currentDisplayedSide to be set.
        /// </summary>
        private void OnReleaseDevice(ITargetInteractive target, IUserDevice device )
        {
            _deviceInteractives[_currentDisplayedSide.Value].active = false;
            _activeUser.SetRayVisible(_currentDisplayedSide.Value, false);
            _activeUser.SetGrabVisible(_currentDisplayedSide.Value, false);
            _rayVisibleStates[_currentDisplayedSide.Value].rayActivationState = true;
            target.transform.GetComponent<ITargetGrabable>().grabable.OnRelease -= OnReleaseDevice;
        }
        
        /// <summary>
        /// Sends a slot click to ProcessSlotIndex with the device that made it. That is the first
        /// world pointer whose user is live and not a CollaborativeUser and whose current raycast
        /// hit this panel's raycaster. AssignRaycaster runs before the raycaster comparison.
        /// </summary>
        protected override void OnClickSlot(int index)
        {
            if (EventSystem.current == null || EventSystem.current.currentInputModule == null)
            {
                Debug.LogError("The current event system is null or the current input module is null");
                return;
            }
            AssignRaycaster();
            // We need the current raycast and the active user on which the raycast is done
            var worldInputModule = EventSystem.current.currentInputModule as WorldInputModule;
            foreach (var eventData in worldInputModule.GetWorldEventDatas())
            {
                if (!eventData.Value.activeUser.IsDestroyed() && !(eventData.Value.activeUser is CollaborativeUser) && ( eventData.Value.pointerCurrentRaycast.module == _raycaster))
                {
                    // The right device is chosen when its input pointerId matches the event's
                    // pointerId; any other pointer is taken as the left device.
                    var activeInput = (eventData.Value.activeUser.rightDevice.input.pointerId == eventData.Value.pointerId) ? eventData.Value.activeUser.rightDevice : eventData.Value.activeUser.leftDevice;
                    ProcessSlotIndex(index, activeInput);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the hand opposite the displayed one when that hand's input is active, otherwise
        /// null. For example, with the panel on Left and the right input active, it returns Right.
        /// A side must be displayed, because .Value is read.
        /// </summary>
        protected override Side? GetItemGrabSide()
        {
            Side? sideToReturn = null;
            if (_activeUser.input.right.active && _currentDisplayedSide.Value == Side.Left)
            {
                sideToReturn = Side.Right;
            } else if (_activeUser.input.left.active && _currentDisplayedSide.Value == Side.Right)
            {
                sideToReturn = Side.Left;
            }

            return sideToReturn;
        }
        
        private void LateUpdate()
        {
            // Does nothing until this component and the async initializer manager have both
            // finished initialising.
            if (!asyncInitDone || AsyncInitializerManager.instance.needInit) return;
            // While locked, the counters are hidden, blinking stops, and no counts or input are
            // processed.
            if (locked)
            {
                if (!IGameObjectHelper.IsComponentDestroyed(_leftControllerIndicatorInstance))
                {
                    _leftControllerIndicatorInstance.gameObject.SetActive(false);
                }
                
                if (!IGameObjectHelper.IsComponentDestroyed(_rightControllerIndicatorInstance))
                {
                    _rightControllerIndicatorInstance.gameObject.SetActive(false);
                }
                
                _blinkingElements?.StopBlink();
                return;
            }
            // A slot counts as filled when its linked item is not destroyed. For example, 2 filled
            // handheld slots show "2" on the panel and on both controller counters.
            var handheldFilledSlots = 0;
            for (int i = 0; i < _slots.Length; i++)
                if(!_slots[i].linkedItem.IsDestroyed())
                    handheldFilledSlots += 1;
            handheldQuantity.text = handheldFilledSlots.ToString();
            if (!_leftControllerInstanceText.IsDestroyed())
            {
                _leftControllerIndicatorInstance.gameObject.SetActive(true);
                _leftControllerInstanceText.text = handheldQuantity.text;
            }
            if (!_rightControllerInstanceText.IsDestroyed())
            {
                _rightControllerIndicatorInstance.gameObject.SetActive(true);
                _rightControllerInstanceText.text = handheldQuantity.text;
            }
            var passiveFilledSlots = 0;
            for (int i = 0; i < _passiveItemsSlots.Length; i++)
                if (!_passiveItemsSlots[i].linkedItem.IsDestroyed())
                    passiveFilledSlots += 1;
            passiveQuantity.text = passiveFilledSlots.ToString();
            // The right hand is checked first. The left hand is checked only when the right press
            // gave no hand to parent to, including when the right press closed the panel.
            var item = CheckInputsForDisplay(_activeUser.input.right, Side.Right);
            if (item.IsComponentDestroyed())
                item = CheckInputsForDisplay(_activeUser.input.left, Side.Left);
            // A returned hand means the panel opens or moves there: it is reparented to that hand
            // and animated in.
            if (item != null)
            {
                _blinkingElements?.StopBlink();
                _blinkingElements = null;
                transform.SetParent(item);
                ShowSequence();
            }
            else
            {
                if (_blinkingElements != null)
                {
                    if (!_blinkingElements.active)
                        _blinkingElements.Start();
                    _blinkingElements.Blink();
                }
                // While a side is displayed and no new hand was returned, that hand's interactive,
                // ray and grab visuals are switched off again every frame.
                if (_currentDisplayedSide != null)
                {
                    _deviceInteractives[_currentDisplayedSide.Value].active = false;
                    _activeUser.SetRayVisible(_currentDisplayedSide.Value, false);
                    _activeUser.SetGrabVisible(_currentDisplayedSide.Value, false);
                }
            }

            // _currentSlots holds the slot index held in each hand, or -1 for none. The indicator
            // is shown only when that item's quantity is above zero, but its text and icon are
            // refreshed either way.
            if (_currentSlots[Side.Left] > -1)
            {
                _leftQuantityIndicator.gameObject
                    .SetActive(_slots[_currentSlots[Side.Left]].linkedItem.inventoryData.quantity > 0);
                _leftConsumableInformation.UpdateData(_slots[_currentSlots[Side.Left]]);
            } 
            else
            {
                _leftQuantityIndicator.gameObject.SetActive(false);

            }

            if (_currentSlots[Side.Right] > -1)
            {
                _rightQuantityIndicator.gameObject
                    .SetActive(_slots[_currentSlots[Side.Right]].linkedItem.inventoryData.quantity > 0);
                _rightConsumableInformation.UpdateData(_slots[_currentSlots[Side.Right]]);
            }
            else
            {
                _rightQuantityIndicator.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Handles an A or B press on one hand and returns that hand's transform when the panel
        /// should open or move there; otherwise returns null.
        /// </summary>
        private Transform CheckInputsForDisplay(IControllerInput input, Side side)
        {
            Transform parent = null;
            if (input.IsButtonDown(ButtonID.ButtonA) || input.IsButtonDown(ButtonID.ButtonB))
            {
                // The canvas is shown right away; the scale animation starts in LateUpdate once
                // the parent is returned. A press while the panel is closing opens it again.
                if (!_canvasGroup.IsCanvasGroupVisible() || _currentDisplayedSide == null)
                {
                    _canvasGroup.ShowElement(_canvas,_raycaster);
                    parent = _activeUser.GetHand(side).transform;
                    HandleRayVisibilityBeforeDisplay(side);
                    _currentDisplayedSide = side;
                }
                else
                {
                    // Pressing the other hand restores the first hand's ray and device before
                    // taking over. Pressing the displayed hand closes the panel.
                    if (_currentDisplayedSide != null && _currentDisplayedSide != side)
                    {
                        RestoreRayAndDeviceState(_currentDisplayedSide.Value);
                        parent = _activeUser.GetHand(side).transform;
                        HandleRayVisibilityBeforeDisplay(side);
                        _currentDisplayedSide = side;
                    }   
                    else HideSequence();
                }
            }

            return parent;
        }

        /// <summary>
        /// Caches what the ray should become on close, then disables the side's device, its
        /// DeviceInteractive, ray and grab visuals. The bare hand restores to visible, a grabbed
        /// object to the inverse of its hideRayOnGrab, and any other device to its current ray
        /// visibility.
        /// </summary>
        private void HandleRayVisibilityBeforeDisplay(Side side)
        {
            IUserDevice device = _activeUser.GetDevice(side);
            _rayVisibleStates[side].device = device;
            // if hand is used we don't care, because a ray can't be displayed in hand.
            if (device is DeviceDefault)
            {
                _rayVisibleStates[side].rayActivationState = true;
            }
            else
             {
                 // try to get the hide ray when grab from an object.
                 if (device.transform.TryGetComponent<ITargetGrabable>(out var targetGrabable))
                 {
                     _rayVisibleStates[side].rayActivationState = !targetGrabable.grabable.hideRayOnGrab;
                 }
                 else
                 {
                     _rayVisibleStates[side].rayActivationState = _activeUser.GetRayVisible(side);
                 }
             }
            
            device.active = false;
            
            // Requires a DeviceInteractive registered for this side in AsyncInit.
            _deviceInteractives[side].active = false;
            
            _activeUser.SetRayVisible(side, false);
            _activeUser.SetGrabVisible(side, false);
        }

        /// <summary>
        ///  Method called by event system to select handheld category
        /// </summary>
        public void OnClickHandheldCategory()
        {
            _handheldCategoryContent.SetActive(true);
            _equipmentCategoryContent.SetActive(false);
            CategoryButtonSequence(_handheldCategoryButton, _equipmentCategoryButton);
        }

        /// <summary>
        /// Method called by event system to select equipment category
        /// </summary>
        public void OnClickEquipmentCategory()
        {
            _handheldCategoryContent.SetActive(false);
            _equipmentCategoryContent.SetActive(true);
            CategoryButtonSequence(_equipmentCategoryButton, _handheldCategoryButton);
        }
        
        /// <summary>
        /// Tweens the chosen tab to the highlight colour and the other tab to white over one
        /// second, with a scale shake on the chosen one. Completion snaps the final colours and
        /// scale; a kill resets only the scale, and only when DoTweenHelpers.CanProcessEvent
        /// allows. UIStretchToParent is applied before starting and after completion.
        /// </summary>
        private void CategoryButtonSequence(Image categoryToActivate, Image categoryToDeactivate)
        {
            _currentSequence?.Kill();
            UIStretchToParent.PropagateToChildren(transform);
            _currentSequence = DOTween.Sequence();
            _currentSequence.Join(categoryToActivate.DOColor(new Color(0.36f, 1f, 0.46f),1).SetEase(Ease.OutQuint));
            _currentSequence.Join(categoryToDeactivate.DOColor(Color.white, 1).SetEase(Ease.OutQuint));
            _currentSequence.Join(categoryToActivate.transform.DOShakeScale(1f, 0.25f,5));
            _currentSequence.OnComplete(() =>
            {
                categoryToDeactivate.color = Color.white;
                categoryToActivate.color = new Color(0.36f, 1f, 0.46f);
                categoryToActivate.transform.localScale = Vector3.one;
                _currentSequence = null;
                UIStretchToParent.PropagateToChildren(transform);
            });
            _currentSequence.OnKill(() =>
            {
                if (DoTweenHelpers.CanProcessEvent())
                {
                    categoryToActivate.transform.localScale = Vector3.one;
                }
                _currentSequence = null;
            });
        }
        
        /// <summary>
        /// Starts the Inventory_VR help dialog when that HUD panel exists. It then tweens the panel
        /// over 0.5 s to its pose on the current hand, taking over the shared sequence slot.
        /// </summary>
        private void ShowSequence()
        {
            var help = UserHUD.instance.GetHUDPanel<UserHelpHUD>();
            if(!IGameObjectHelper.IsDestroyed(help))
                help.StartDialog("Inventory_VR");
            
            _currentSequence?.Kill();
            // Killing a closing hides the canvas, so it is shown again here.
            _canvasGroup.ShowElement(_canvas,_raycaster);
            UIStretchToParent.PropagateToChildren(transform);
            
            Vector3 targetPosition;
            Vector3 targetEulerAngles;
            _currentSequence = DOTween.Sequence();
            // Remote users get the same height and tilt but no forward Z offset.
            if (_activeUser.userType == UserType.Remote)
            {
                targetPosition = new Vector3(0, 0.18f, 0);
                targetEulerAngles = new Vector3(20, 0, 0);
            }
            else
            {
                targetPosition = new Vector3(0, 0.18f, 0.0785f);
                targetEulerAngles = new Vector3(20, 0, 0);
            }

            _currentSequence.Join(transform.DOLocalMove(targetPosition, 0.5f).SetEase(Ease.OutQuint));
            _currentSequence.Join(transform.DOLocalRotate(targetEulerAngles, 0.5f).SetEase(Ease.OutQuint));
            _currentSequence.Join(transform.DOScale(1, 0.5f).SetEase(Ease.OutBounce));
            // The collider is enabled only here, once the panel is fully open. A kill instead
            // snaps to the target pose when events can be processed, without enabling the
            // collider.
            _currentSequence.OnComplete(() =>
            {
                _collider.enabled = true;
                _currentSequence = null;
                transform.localScale = Vector3.one;
                transform.localEulerAngles = targetEulerAngles; ;
                transform.localPosition = targetPosition;
                UIStretchToParent.PropagateToChildren(transform);
            });
            _currentSequence.OnKill(() =>
            {
                if (DoTweenHelpers.CanProcessEvent())
                {
                    transform.localScale = Vector3.one;
                    transform.localEulerAngles = targetEulerAngles; ;
                    transform.localPosition = targetPosition;
                }
                _currentSequence = null;
            });
        }
        /// <summary>
        /// Does nothing unless a side is displayed. It restores that hand's state and clears the
        /// side immediately, so input handling stops treating the panel as displayed. It then
        /// scales to zero over 0.5 s and hides the canvas on completion.
        /// </summary>
        private void HideSequence()
        {
            if (_currentDisplayedSide != null)
            {
                RestoreRayAndDeviceState(_currentDisplayedSide.Value);
                _currentDisplayedSide = null;
                _currentSequence?.Kill();
                UIStretchToParent.PropagateToChildren(transform);
                _collider.enabled = false;
                _currentSequence = DOTween.Sequence();
            
                _currentSequence.Join(transform.DOScale(0, 0.5f).SetEase(Ease.InBounce));
                _currentSequence.OnComplete(() =>
                {
                    _canvasGroup.HideElement(_canvas,_raycaster);
                    _collider.enabled = false;
                    _currentSequence = null;
                    transform.localScale = Vector3.zero;
                });
                // On kill, the scale is forced to zero in every case, but the canvas and collider
                // are hidden only when events can be processed.
                _currentSequence.OnKill(() =>
                {
                    if (DoTweenHelpers.CanProcessEvent())
                    {
                       _canvasGroup.HideElement(_canvas,_raycaster);
                       _collider.enabled = false;
                    }
                    transform.localScale = Vector3.zero;
                });
            }
            
        }
        
        /// <summary>
        /// Reverses HandleRayVisibilityBeforeDisplay: it re-enables the side's device and
        /// interactive, sets the ray from the cached state and the grab visual from the user's
        /// useGrab.
        /// </summary>
        private void RestoreRayAndDeviceState(Side side)
        {
            _activeUser.GetDevice(side).active = true;
            _deviceInteractives[side].active = true;
            _activeUser.SetRayVisible(side, _rayVisibleStates[side].rayActivationState);
            _activeUser.SetGrabVisible(side, _activeUser.useGrab);
        }

        #region ConsumableInformation

        /// <summary>
        /// Binds to the indicator's fixed hierarchy. Child 0, child 1 holds the name label. Child
        /// 0, child 0 holds the quantity text somewhere below it, and its own first child holds the
        /// icon Image.
        /// </summary>
        private class ConsumableInformation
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
            /// Copies the name, quantity and icon of the slot's linked item, so the slot must have
            /// a linked item.
            /// </summary>
            public void UpdateData(UserInventorySlot inventorySlot)
            {
                label.text = inventorySlot.linkedItem.inventoryData.inventoryItemName;
                quantity.text = inventorySlot.linkedItem.inventoryData.quantity.ToString();
                image.sprite = inventorySlot.linkedItem.inventoryData.icon;
            }
        }

        #endregion

        /// <summary>
        /// Ray visibility to restore for one side when the panel closes. It stays visible until
        /// HandleRayVisibilityBeforeDisplay caches another value.
        /// </summary>
        private class RayCache
        {
            public IUserDevice device;
            public Side side { get; private set; }
            public bool rayActivationState = true;
            
            internal RayCache(Side side)
            {
                this.side = side;
            }
        }
    }
}
