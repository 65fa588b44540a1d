/*
 * One inventory slot display. Init hides the slot and caches the label wrapper, so it must run
 * before AssignItem. AssignItem shows the item's name and icon and marks the item as stored inside
 * the inventory, or hides the slot when given null.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR.UserInventory
{
    public class UserClassicPassiveInventorySlot : MonoBehaviour
    {
        public IUserInventoryItem linkedItem { get; set; }

        [SerializeField, Required] private Image _icon;
        [SerializeField, Required] private Transform _labelTransform;

        private ITextMeshProUGUI_Wrapper _label;
        private Sequence _currentSequence;

        public void Init(int ID)
        {
            _label = _labelTransform.GetComponent<ITextMeshProUGUI_Wrapper>();

            gameObject.SetActive(false);
        }

        public void AssignItem(IUserInventoryItem linkedItem)
        {
            this.linkedItem = linkedItem;

            if(linkedItem != null)
            {
                gameObject.SetActive(true);

                this.linkedItem.inventoryData.storedInsideInventory = true;

                _label.text = linkedItem.inventoryData.inventoryItemName;

                _icon.gameObject.SetActive(true);
                _icon.sprite = linkedItem.inventoryData.icon;
                // The icon starts at zero scale, tinted yellow. Over one second it fades to full
                // alpha, turns white and bounces back to full scale, with all three tweens running
                // together.
                _icon.transform.localScale = Vector3.zero;

                var sequence = DOTweenUIUtils.CreateUnscaledSequence();
                _icon.color = Color.yellow;
                sequence.Append(_icon.DOFade(1, 1).SetEase(Ease.OutQuint));
                sequence.Join(_icon.DOColor(Color.white, 1).SetEase(Ease.OutCubic));
                sequence.Join(_icon.transform.DOScale(1, 1).SetEase(Ease.OutBounce));
                // Completion and kill both clear the field, so it is non-null only while the
                // animation is running.
                sequence.OnComplete(() =>
                {
                    _currentSequence = null;
                });
                sequence.OnKill(() =>
                {
                    _currentSequence = null;
                });
                _currentSequence = sequence;
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
