/*
 * Drives one inventory slot's UI: it shows a linked item's icon and quantity, a shortcut digit and
 * a device name, and animates selection with DOTween. Init must run first, since it resolves the
 * text wrappers, wires the Button click to OnClick, stores the ID and puts the slot in the default
 * state. AssignItem binds or clears an item and plays an icon pop-in, while SetSelectionState
 * shows or fades the hand markers and backgrounds. Both share _currentSequence, so each new
 * animation kills the running one.
 */
using ZALRAZO.Unity.Validator;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR.UserInventory {
    public class UserInventorySlot : MonoBehaviour {
        [SerializeField]
        private SlotType _slotType;

        [SerializeField]
        [Optional]
        private Transform _shortcutTextTransform;

        [SerializeField]
        [Required]
        private Transform _quantityTextTransform;

        [SerializeField]
        [Required]
        private Transform _deviceNameTransform;

        [SerializeField]
        [Required]
        private Image _leftHand;

        [SerializeField]
        [Required]
        private Image _rightHand;

        [SerializeField]
        [Required]
        private Image _icon;

        [SerializeField]
        [Required]
        private Image _backgroundLeft;

        [SerializeField]
        [Required]
        private Image _backgroundRight;

        /// <summary>
        /// Tween shared by AssignItem and SetSelectionState; killing it fires its OnKill, which
        /// resets the icon and nulls this field, so at most one slot animation runs at a time.
        /// </summary>
        private Sequence _currentSequence;

        public EmptyEvent OnClick;

        public int ID { get; private set; }
        public SlotType slotType => _slotType;
        public ITextMeshProUGUI_Wrapper shortcut { get; private set; }
        public ITextMeshProUGUI_Wrapper quantity { get; private set; }
        public ITextMeshProUGUI_Wrapper deviceName { get; private set; }
        public Image icon => _icon;
        public Image backgroundLeft => _backgroundLeft;
        public Image backgroundRight => _backgroundRight;

        /// <summary>
        /// Null means the slot is empty; setting it directly skips the icon and quantity refresh
        /// that AssignItem does.
        /// </summary>
        public IUserInventoryItem linkedItem { get; set; }

        /// <summary>
        /// Must run before any other method, because quantity and deviceName stay null until here
        /// and later methods dereference them.
        /// </summary>
        public void Init(int ID) {
            if(_shortcutTextTransform != null) {
                shortcut = _shortcutTextTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            }

            quantity = _quantityTextTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            quantity.text = string.Empty;

            deviceName = _deviceNameTransform.GetComponent<ITextMeshProUGUI_Wrapper>();

            var btn = this.GetComponent<Button>();
            if(btn != null) {
                btn.onClick.AddListener(() => OnClick.Invoke());
            }

            this.icon.gameObject.SetActive(false);

            this.ID = ID;

            // IDs 0 to 8 show "1" to "9", and every ID from 9 up shows "0"; for example ID 3 shows
            // "4", and IDs 9 and 12 both show "0".
            if(shortcut != null) {
                if(this.ID < 9) {
                    shortcut.text = (this.ID+1).ToString();
                } else {
                    shortcut.text = "0";
                }
            }

            // The Default branch never reads linkedItem, so this call works while the slot is
            // still empty.
            SetSelectionState(SelectionState.Default, string.Empty, false, false);
        }

        /// <summary>
        /// Any item already in targetSlot is overwritten rather than moved back here, and both
        /// slots end highlighted with an empty device name.
        /// </summary>
        public void SwapTo(UserInventorySlot targetSlot) {
            targetSlot.AssignItem(this.linkedItem);
            targetSlot.SetSelectionState(SelectionState.Highlighted, string.Empty, false, false);

            this.AssignItem(null);
            this.SetSelectionState(SelectionState.Highlighted, string.Empty, false, false);
        }

        /// <summary>
        /// A non-null item is marked as stored and gets the pooled "generic_inventory_item" sprite
        /// if it has no icon, which is cached on the item; null hides the icon and the quantity.
        /// </summary>
        public void AssignItem(IUserInventoryItem linkedItem) {
            this.linkedItem = linkedItem;
            if(linkedItem != null) {
                linkedItem.inventoryData.storedInsideInventory = true;
                this.icon.gameObject.SetActive(true);
                if(linkedItem.inventoryData.icon == null) {
                    linkedItem.inventoryData.icon = Pool<Sprite>.Get("generic_inventory_item", typeof(SpritePool));
                }
                this.icon.sprite = linkedItem.inventoryData.icon;
                // The count is hidden when it is zero or less, but its text is still refreshed.
                this.quantity.gameObject.SetActive(linkedItem.inventoryData.quantity > 0);
                this.UpdateQuantity();

                // Killing runs the old OnKill, which sets the icon to white at scale one, so the
                // zero scale and yellow tint must be applied after this.
                if(_currentSequence != null) {
                    _currentSequence.Kill();
                }
                this.icon.transform.localScale = Vector3.zero;
                var sequence = DOTween.Sequence();
                this.icon.color = Color.yellow;
                // Over one second the icon fades in, goes from yellow to white and bounces from
                // scale zero to one; OnComplete and OnKill both force the end values, so an
                // interrupted pop-in never leaves it shrunk or tinted.
                sequence.Append(this.icon.DOFade(1f,1f).SetEase(Ease.OutQuint));
                sequence.Join(this.icon.DOColor(Color.white, 1f).SetEase(Ease.OutCubic));
                sequence.Join(this.icon.transform.DOScale(1f, 1f).SetEase(Ease.OutBounce));
                sequence.OnComplete(() => {
                    this.icon.color = Color.white;
                    this.icon.transform.localScale = Vector3.one;
                    _currentSequence = null;
                });
                sequence.OnKill(() => {
                    this.icon.color = Color.white;
                    this.icon.transform.localScale = Vector3.one;
                    _currentSequence = null;
                });
                _currentSequence = sequence;
            } else {
                this.icon.gameObject.SetActive(false);
                this.quantity.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Selected writes to linkedItem.inventoryData, so that state needs a linked item.
        /// </summary>
        public void SetSelectionState(SelectionState state, string name, bool isLeft, bool isRight, bool animate = true) {
            deviceName.text = name;

            switch(state) {
                // Only the sides flagged by isLeft and isRight are shown. With animate they start
                // transparent and fade in over 0.5 s while the icon shakes for 1 s; without it
                // they turn opaque at once.
                case SelectionState.Selected:
                    {
                        this.linkedItem.inventoryData.storingToInventory = false;
                        _leftHand.gameObject.SetActive(isLeft);
                        _rightHand.gameObject.SetActive(isRight);
                        backgroundLeft.gameObject.SetActive(isLeft);
                        backgroundRight.gameObject.SetActive(isRight);

                        if(animate) {
                            if(_currentSequence != null) {
                                _currentSequence.Kill();
                            }
                            this.backgroundLeft.color = this.backgroundLeft.color.Alpha(0f);
                            this.backgroundRight.color = this.backgroundRight.color.Alpha(0f);
                            this._leftHand.color = this._leftHand.color.Alpha(0f);
                            this._rightHand.color = this._rightHand.color.Alpha(0f);

                            var sequence = DOTween.Sequence();
                            sequence.Join(this.icon.transform.DOShakeScale(1f, 1f));
                            sequence.Join(this.backgroundLeft.DOFade(1f, 0.5f));
                            sequence.Join(this.backgroundRight.DOFade(1f, 0.5f));
                            sequence.Join(this._leftHand.DOFade(1f, 0.5f));
                            sequence.Join(this._rightHand.DOFade(1f, 0.5f));
                            sequence.OnComplete(() => {
                                _currentSequence = null;
                                this.icon.transform.localScale = Vector3.one;
                            });
                            sequence.OnKill(() => {
                                _currentSequence = null;
                                this.icon.transform.localScale = Vector3.one;
                            });
                            _currentSequence = sequence;
                        } else {
                            // The running sequence is still killed so its tweens stop changing
                            // these images after their alpha is set.
                            if(_currentSequence != null) {
                                _currentSequence.Kill();
                            }
                            this.backgroundLeft.color = this.backgroundLeft.color.Alpha(1f);
                            this.backgroundRight.color = this.backgroundRight.color.Alpha(1f);
                            this._leftHand.color = this._leftHand.color.Alpha(1f);
                            this._rightHand.color = this._rightHand.color.Alpha(1f);
                        }
                    }
                    break;
                // Every non-Selected value behaves the same and ignores animate: markers start
                // opaque, fade out over 0.5 s with a lighter shake, and on completion the
                // backgrounds are deactivated and the hands set from isLeft and isRight.
                case SelectionState.Highlighted:
                case SelectionState.Default:
                default:
                    {
                        if(_currentSequence != null) {
                            _currentSequence.Kill();
                        }
                        this.backgroundLeft.color = this.backgroundLeft.color.Alpha(1f);
                        this.backgroundRight.color = this.backgroundRight.color.Alpha(1f);
                        this._leftHand.color = this._leftHand.color.Alpha(1f);
                        this._rightHand.color = this._rightHand.color.Alpha(1f);
                        var sequence = DOTween.Sequence();
                        sequence.Join(this.icon.transform.DOShakeScale(1f, 0.5f, 5));
                        sequence.Join(this.backgroundLeft.DOFade(0f, 0.5f));
                        sequence.Join(this.backgroundRight.DOFade(0f, 0.5f));
                        sequence.Join(this._leftHand.DOFade(0f, 0.5f));
                        sequence.Join(this._rightHand.DOFade(0f, 0.5f));
                        sequence.OnComplete(() => {
                            _currentSequence = null;
                            this.backgroundLeft.gameObject.SetActive(false);
                            this.backgroundRight.gameObject.SetActive(false);
                            this._leftHand.gameObject.SetActive(isLeft);
                            this._rightHand.gameObject.SetActive(isRight);
                        });
                        // On kill only the icon scale is reset; the active states of the
                        // backgrounds and hands are left as they are.
                        sequence.OnKill(() => { 
                            _currentSequence = null;
                            this.icon.transform.localScale = Vector3.one;
                        });
                        _currentSequence = sequence;
                    }
                    break;
            }

        }

        /// <summary>
        /// Requires a linked item; writes the raw count, so a quantity of 3 shows "3".
        /// </summary>
        public void UpdateQuantity() {
            this.quantity.text = this.linkedItem.inventoryData.quantity.ToString();
        }
    }
}
