using UnityEngine;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.XR.Dialog.UI
{
    /// <summary>
    /// Selectable button of the dialog grid, identified by its ID. A click toggles its selection,
    /// unselects the other buttons of its group and is handed to the DialogController above it.
    /// </summary>
    public class GridButton : MonoBehaviour, IPointerClickHandler
    {
        public string ID;
        public string groupID;
        public string buttonText;
        public Sprite sprite;
        public Color color;
        public Color selectedSquareColor;
        public bool selected;

        public void OnPointerClick(PointerEventData eventData)
        {
            selected = !selected;
            if (selected && !string.IsNullOrEmpty(groupID) && transform.parent)
                foreach (var other in transform.parent.GetComponentsInChildren<GridButton>())
                    if (other != this && other.groupID == groupID) other.selected = false;

            GetComponentInParent<DialogController>()?.OnGridButtonClicked(ID, eventData.pointerId);
        }
    }
}
