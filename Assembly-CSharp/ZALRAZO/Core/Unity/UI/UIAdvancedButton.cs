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
        /// Set while the base has seen an enter without its exit.
        /// </summary>
        private bool _entered;

        /// <summary>
        /// Turns raycast hits and interactability on or off together, then passes the same state to
        /// every child entity; a null child array is skipped.
        /// </summary>
        public void SetActive(bool state)
        {
            // A hovered button that is switched off leaves its hover first, so its parts then keep
            // the disabled look.
            if (!state && _entered)
            {
                OnPointerExit(null);
            }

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
        /// button swallows the event; only the exit that ends an enter the base has seen still
        /// reaches it, so the base is never left with half an enter/exit pair.
        /// </summary>
        public override void OnPointerEnter(PointerEventData ped)
        {
            if (button != null && button.interactable && button.enabled)
            {
                _entered = true;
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
            if (button != null && (_entered || button.interactable && button.enabled))
            {
                _entered = false;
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
