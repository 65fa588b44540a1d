using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Dialog.UI
{
    /// <summary>
    /// Grid of GridButtons shown in the dialog panel.
    /// </summary>
    public class ButtonGrid : MonoBehaviour
    {
        public Vector2 cellSize = new Vector2(100f, 50f);
        readonly List<GridButton> _buttons = new List<GridButton>();

        /// <summary>
        /// Returns the selected buttons in the order they were added.
        /// </summary>
        public GridButton[] GetSelectedButtons() => _buttons.Where(b => b.selected).ToArray();

        public Vector2 GetCellSize() => cellSize;

        public void ResizeCell(int width, int height) => cellSize = new Vector2(width, height);

        public void Clear()
        {
            // Destroy is deferred, but the list is emptied at once, so GetSelectedButtons stops
            // returning them immediately.
            foreach (var b in _buttons) Destroy(b.gameObject);
            _buttons.Clear();
        }

        public GridButton AddGridButton(string id, string groupID, string text, Sprite sprite, Color color, Color selectedSquareColor)
        {
            var button = new GameObject(id).AddComponent<GridButton>();
            // Passing false keeps the button's local values under the grid.
            button.transform.SetParent(transform, false);
            button.ID = id; button.groupID = groupID; button.buttonText = text; button.sprite = sprite;
            button.color = color; button.selectedSquareColor = selectedSquareColor;
            _buttons.Add(button);
            return button;
        }

        public Tween Show(bool animated) => Scale(Vector3.one, animated);

        /// <summary>
        /// Hiding scales the grid to zero; the object stays active.
        /// </summary>
        public Tween Hide(bool animated) => Scale(Vector3.zero, animated);

        Tween Scale(Vector3 scale, bool animated)
        {
            // Animated scaling takes 0.3 s. A non-animated scale is completed at once, so it is
            // applied before the tween is returned.
            var t = transform.DOScale(scale, animated ? 0.3f : 0f);
            if (!animated) t.Complete();
            return t;
        }
    }
}
