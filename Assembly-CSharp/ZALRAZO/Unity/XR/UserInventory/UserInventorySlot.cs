/*
 * Drives one inventory slot in the UI. Init finds the text wrappers, forwards button clicks to
 * OnClick and sets the shortcut label. AssignItem links an item, shows its icon and quantity and
 * plays a pop-in tween. SetSelectionState shows or fades the hand markers and backgrounds. Both
 * animating methods share _currentSequence, and each kills the running sequence before starting
 * its own. SwapTo moves the item to another slot and clears this one.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Events;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.XR.Types;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using static ZALRAZO.Core.Unity.Extensions.ColorExtensions;
using static ZALRAZO.Core.Unity.IGameObjectHelper;
using static ZALRAZO.Unity.Utils.DoTweenHelpers;

namespace ZALRAZO.Unity.XR.UserInventory {
    [ZALRAZO.Core.Unity.ZALRAZOCustomEditor]
    public class UserInventorySlot : ZALRAZO.Core.Unity.CoreMonoBehaviour {

        [SerializeField]
        SlotType _slotType;

        [SerializeField, Optional]
        Transform _shortcutTextTransform;
        public ITextMeshProUGUI_Wrapper shortcut { get; private set; }
        [SerializeField, Required]
        Transform _quantityTextTransform;
        public ITextMeshProUGUI_Wrapper quantity { get; private set; }
        [SerializeField, Required]
        Transform _deviceNameTransform;
        public ITextMeshProUGUI_Wrapper deviceName { get; private set; }
        [SerializeField, Required]
        Image _leftHand;
        [SerializeField, Required]
        Image _rightHand;
        [SerializeField, Required]
        Image _icon;
        public Image icon { get => _icon; }
        [SerializeField, Required]
        Image _backgroundLeft;
        public Image backgroundLeft { get => _backgroundLeft; }
        [SerializeField, Required]
        Image _backgroundRight;
        public Image backgroundRight { get => _backgroundRight; }

        /// <summary>
        /// Holds the one running sequence. The OnComplete and OnKill callbacks null it, so a
        /// non-null value means an animation is still in progress.
        /// </summary>
        Sequence _currentSequence;
        public event EmptyEvent OnClick;

        public int ID { get; private set; }
        public SlotType slotType { get => _slotType; }

        public IUserInventoryItem linkedItem { get; set; }

        /// <summary>
        /// Call this before AssignItem, SetSelectionState or UpdateQuantity, because quantity and
        /// deviceName are only looked up here and are null until then.
        /// </summary>
        public void Init(int ID) {
            if (_shortcutTextTransform != null)
                shortcut = _shortcutTextTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            
            quantity = _quantityTextTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            quantity.text = string.Empty;
            deviceName = _deviceNameTransform.GetComponent<ITextMeshProUGUI_Wrapper>();

            Button button = GetComponent<Button>();
            // Subscribes only when a Button component exists. The lambda reads OnClick at click
            // time, so handlers added after Init still fire.
            if (!IGameObjectHelper.IsComponentDestroyed(button)) {
                button.onClick.AddListener(() => {
                    OnClick?.Invoke();
                });
            }

            icon.gameObject.SetActive(false);

            this.ID = ID;
            if (shortcut != null) {
                // IDs 0 to 8 show "1" to "9", and any higher ID shows "0". For example, ID 3 shows
                // "4" and ID 9 shows "0".
                if (this.ID < 9) {
                    shortcut.text = (this.ID + 1).ToString();
                }
                else {
                    shortcut.text = "0";
                }
            }

            // grabSelected is used here because that branch never touches linkedItem, which is
            // still null. The initialState branch would dereference it.
            SetSelectionState(SelectionState.grabSelected, string.Empty, false, false);
        }

        /// <summary>
        /// The target receives the item before this slot is cleared, because AssignItem(null)
        /// overwrites linkedItem. Both slots then fade their highlights out through
        /// shortcutSelected.
        /// </summary>
        public void SwapTo(UserInventorySlot targetSlot) {
            targetSlot.AssignItem(linkedItem);
            targetSlot.SetSelectionState(SelectionState.shortcutSelected, string.Empty, false, false);

            AssignItem(null);
            SetSelectionState(SelectionState.shortcutSelected, string.Empty, false, false);
        }

        public void AssignItem(IUserInventoryItem linkedItem) {
            this.linkedItem = linkedItem;
            if (linkedItem != null) {
                linkedItem.inventoryData.storedInsideInventory = true;
                icon.gameObject.SetActive(true);
                if (linkedItem.inventoryData.icon == null) {
                    // When the item has no sprite, the pooled generic sprite is written back onto
                    // the item's data, so later assignments reuse it.
                    linkedItem.inventoryData.icon = Pool<Sprite>.Get("generic_inventory_item", typeof(SpritePool));
                }
                icon.sprite = linkedItem.inventoryData.icon;

                // The label is hidden when quantity is zero or less, but its text is still
                // refreshed below.
                quantity.gameObject.SetActive(linkedItem.inventoryData.quantity > 0);
                UpdateQuantity();
                // Killing first lets the old sequence's OnKill reset the scale to one, and the
                // next line then zeroes it. In the reverse order the kill would undo the zeroing.
                _currentSequence?.Kill();
                icon.transform.localScale = Vector3.zero;
                _currentSequence = ZALRAZO.Core.Unity.UI.DOTweenUIUtils.CreateUnscaledSequence();
                // Over 1 second, the joined tweens fade the icon in, tint it from yellow to white
                // and grow it from scale 0 to 1.
                icon.color = Color.yellow;
                _currentSequence.Append(icon.DOFade(1, 1).SetEase(Ease.OutSine));
                _currentSequence.Join(icon.DOColor(Color.white, 1).SetEase(Ease.OutBack));
                _currentSequence.Join(icon.transform.DOScale(1, 1).SetEase(Ease.InOutQuart));
                _currentSequence.OnComplete(() => {
                    icon.color = Color.white;
                    icon.transform.localScale = Vector3.one;
                    _currentSequence = null;
                });
                // When the tween is cut short, the icon's full size and white colour are restored
                // only if CanProcessEvent returns true. The field is cleared either way.
                _currentSequence.OnKill(() => {
                    if (CanProcessEvent()) {
                        icon.color = Color.white;
                        icon.transform.localScale = Vector3.one;
                    }
                    _currentSequence = null;
                });
            }
            else {
                icon.gameObject.SetActive(false);
                quantity.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// name always replaces the device label. isLeft and isRight choose which hand marker and
        /// background take part. animate only matters for initialState, because the selected states
        /// always animate.
        /// </summary>
        public void SetSelectionState(SelectionState state, string name, bool isLeft, bool isRight, bool animate = true) {
            deviceName.text = name;
            switch (state) {
                case SelectionState.initialState: {
                    // This branch requires a non-null linkedItem and clears its storingToInventory
                    // flag.
                    linkedItem.inventoryData.storingToInventory = false;
                    _leftHand.gameObject.SetActive(isLeft);
                    _rightHand.gameObject.SetActive(isRight);
                    backgroundLeft.gameObject.SetActive(isLeft);
                    backgroundRight.gameObject.SetActive(isRight);
                    // The four images start transparent and fade to full alpha over 0.5 seconds
                    // while the icon shakes for 1 second. If the sequence is killed, the icon
                    // scale is reset, but the fades stay wherever they stopped.
                    if (animate) {
                        _currentSequence?.Kill();
                        backgroundLeft.color = backgroundLeft.color.Alpha(0);
                        backgroundRight.color = backgroundRight.color.Alpha(0);
                        _leftHand.color = _leftHand.color.Alpha(0);
                        _rightHand.color = _rightHand.color.Alpha(0);
                        _currentSequence = ZALRAZO.Core.Unity.UI.DOTweenUIUtils.CreateUnscaledSequence();
                        _currentSequence.Join(icon.transform.DOShakeScale(1, 1, 10, 90));
                        _currentSequence.Join(backgroundLeft.DOFade(1, 0.5f));
                        _currentSequence.Join(backgroundRight.DOFade(1, 0.5f));
                        _currentSequence.Join(_leftHand.DOFade(1, 0.5f));
                        _currentSequence.Join(_rightHand.DOFade(1, 0.5f));
                        _currentSequence.OnComplete(() => {
                            _currentSequence = null;
                            icon.transform.localScale = Vector3.one;
                        });
                        _currentSequence.OnKill(() => {
                            _currentSequence = null;
                            if (CanProcessEvent()) {
                                icon.transform.localScale = Vector3.one;
                            }
                        });
                    }
                    else {
                        // Without animation, any running sequence is stopped and the visible
                        // images are set fully opaque at once.
                        _currentSequence?.Kill();
                        backgroundLeft.color = backgroundLeft.color.Alpha(1);
                        backgroundRight.color = backgroundRight.color.Alpha(1);
                        _leftHand.color = _leftHand.color.Alpha(1);
                        _rightHand.color = _rightHand.color.Alpha(1);
                    }
                    break;
                }
                case SelectionState.grabSelected:
                // This mirrors initialState: the images snap to full alpha and then fade to 0 over
                // 0.5 seconds. Only on completion are the backgrounds hidden and the hand markers
                // set from isLeft and isRight. A kill skips that step and resets only the icon
                // scale.
                case SelectionState.shortcutSelected: {
                    _currentSequence?.Kill();
                    backgroundLeft.color = backgroundLeft.color.Alpha(1);
                    backgroundRight.color = backgroundRight.color.Alpha(1);
                    _leftHand.color = _leftHand.color.Alpha(1);
                    _rightHand.color = _rightHand.color.Alpha(1);
                    _currentSequence = ZALRAZO.Core.Unity.UI.DOTweenUIUtils.CreateUnscaledSequence();
                    _currentSequence.Join(icon.transform.DOShakeScale(1, 0.5f, 5, 90));
                    _currentSequence.Join(backgroundLeft.DOFade(0, 0.5f));
                    _currentSequence.Join(backgroundRight.DOFade(0, 0.5f));
                    _currentSequence.Join(_leftHand.DOFade(0, 0.5f));
                    _currentSequence.Join(_rightHand.DOFade(0, 0.5f));
                    _currentSequence.OnComplete(() => {
                        _currentSequence = null;
                        backgroundLeft.gameObject.SetActive(false);
                        backgroundRight.gameObject.SetActive(false);
                        _leftHand.gameObject.SetActive(isLeft);
                        _rightHand.gameObject.SetActive(isRight);
                    });
                    _currentSequence.OnKill(() => {
                        _currentSequence = null;
                        if (CanProcessEvent()) {
                            icon.transform.localScale = Vector3.one;
                        }
                    });
                    break;
                }
            }
        }

        /// <summary>
        /// This requires a non-null linkedItem. AssignItem only calls it on the non-null path.
        /// </summary>
        public void UpdateQuantity() {
            quantity.text = linkedItem.inventoryData.quantity.ToString();
        }
    }
}
