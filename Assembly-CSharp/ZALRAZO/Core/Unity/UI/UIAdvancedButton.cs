using ZALRAZO.Core.Unity.Validator;

using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Core.Unity.UI
{
    /// <summary>
    /// Button wrapper that forwards pointer and move events to the base behaviour only while the
    /// button is usable.
    /// </summary>
    public class UIAdvancedButton : UIAdvancedBehaviour<Button>
    {
        public Button button => selectable;

        public bool interactable
        {
            get => button.interactable;
            set => button.interactable = value;
        }

        public override string asyncInitFamily => "003_XR_UI";

        /// <summary>
        /// Turns raycast hits and interactability on or off together, then passes the same state to
        /// every child entity; a null child array is skipped.
        /// </summary>
        public void SetActive(bool state)
        {
            button.targetGraphic.raycastTarget = state;
            button.interactable = state;

            if (_childEntities != null)
            {
                for (int i = 0; i < _childEntities.Length; i++)
                {
                    _childEntities[i].SetGraphicActive(state);
                }
            }
        }

        /// <summary>
        /// Every pointer handler here uses the same guard: a missing, non-interactable or disabled
        /// button swallows the event, so the base never sees half an enter/exit pair from it.
        /// </summary>
        public override void OnPointerEnter(PointerEventData ped)
        {
            if (button != null && button.interactable && button.enabled)
            {
                base.OnPointerEnter(ped);
            }
        }

        public override void OnMove(AxisEventData aed)
        {
            if (button != null && button.interactable && button.enabled)
            {
                base.OnMove(aed);
            }
        }

        public override void OnPointerClick(PointerEventData ped)
        {
            if (button != null && button.interactable && button.enabled)
            {
                base.OnPointerClick(ped);
            }
        }

        public override void OnPointerDown(PointerEventData ped)
        {
            if (button != null && button.interactable && button.enabled)
            {
                base.OnPointerDown(ped);
            }
        }

        public override void OnPointerExit(PointerEventData ped)
        {
            if (button != null && button.interactable && button.enabled)
            {
                base.OnPointerExit(ped);
            }
        }

        public override void OnPointerUp(PointerEventData ped)
        {
            if (button != null && button.interactable && button.enabled)
            {
                base.OnPointerUp(ped);
            }
        }
    }
}
