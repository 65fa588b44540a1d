using UnityEngine;

namespace ZALRAZO.Unity.XR.Dialog.UI
{
    /// <summary>
    /// Selectable button of the dialog grid, identified by its ID.
    /// </summary>
    public class GridButton : MonoBehaviour
    {
        public string ID;
        public string groupID;
        public string buttonText;
        public Sprite sprite;
        public Color color;
        public Color selectedSquareColor;
        public bool selected;
    }
}
