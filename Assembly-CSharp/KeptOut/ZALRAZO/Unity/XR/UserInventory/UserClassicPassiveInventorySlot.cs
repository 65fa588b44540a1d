/*
 * Displays one inventory item in a slot. Init grabs the label wrapper and hides the slot;
 * AssignItem then either fills the slot from the item's inventory data and plays a one-second
 * pop-in of the icon, or hides the slot when given null.
 */
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity.Validator;
using DG.Tweening;

using DO = DG.Tweening.DOTween;
namespace ZALRAZO.Unity.XR.UserInventory
{
    public class UserClassicPassiveInventorySlot : MonoBehaviour
    {
        [SerializeField] [Required] private Image _icon;
        [SerializeField] [Required] private Transform _labelTransform;
        private ITextMeshProUGUI_Wrapper _label;

        public IUserInventoryItem linkedItem { get; set; }


        private DG.Tweening.Sequence _currentSequence;

        public void Init(int ID)
        {
            _label = _labelTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            gameObject.SetActive(false);
        }


        public void AssignItem(IUserInventoryItem linkedItem)
        {
            this.linkedItem = linkedItem;

            if (linkedItem != null)
            {
                gameObject.SetActive(true);
                // Displaying the item also marks it as stored inside the inventory.
                linkedItem.inventoryData.storedInsideInventory = true;
                _label.text = linkedItem.inventoryData.inventoryItemName;
                _icon.gameObject.SetActive(true);
                _icon.sprite = linkedItem.inventoryData.icon;
                // The icon starts at zero scale and yellow; the joined tweens then fade it to full
                // alpha, tint it white and bounce it to scale 1, all over 1 s.
                _icon.transform.localScale = Vector3.zero;

                var sequence = DO.Sequence();
                _icon.color = Color.yellow;
                sequence.Append(_icon.DOFade(1, 1f).SetEase(DG.Tweening.Ease.OutQuint));
                sequence.Join(_icon.DOColor(Color.white, 1f).SetEase(DG.Tweening.Ease.OutCubic));
                sequence.Join(_icon.transform.DOScale(1, 1f).SetEase(DG.Tweening.Ease.OutBounce));
                sequence.OnComplete(() =>
                {
                    _currentSequence = null;
                });
                // Kill and completion both clear the stored sequence.
                sequence.OnKill(() =>
                {
                    _currentSequence = null;
                });
                _currentSequence = sequence;
            }
            else
            {
                // A null item still replaces the link above and then hides the whole slot.
                gameObject.SetActive(false);
            }
        }
    }
}
