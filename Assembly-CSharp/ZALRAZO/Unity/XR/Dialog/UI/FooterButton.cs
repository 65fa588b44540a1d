using UnityEngine;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.XR.Dialog.UI
{
    /// <summary>
    /// Footer button of the dialog panel; a click tells the DialogController above it which action was chosen.
    /// </summary>
    public class FooterButton : MonoBehaviour, IPointerClickHandler
    {
        public enum Type { Validate, Cancel, Previous, Repeat }

        public Type type;

        public void OnPointerClick(PointerEventData eventData) => GetComponentInParent<DialogController>()?.OnFooterButtonClicked(type, eventData.pointerId);
    }
}
