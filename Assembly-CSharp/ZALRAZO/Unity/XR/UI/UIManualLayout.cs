using UnityEngine;
using UnityEngine.EventSystems;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR.UI
{
    /// <summary>
    /// Lays its active child elements out one after the other (horizontally or vertically, spaced) or in grid cells;
    /// each element sizes and places itself from the share of the flexible size it asks for.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class UIManualLayout : UIBehaviour, IUIManualLayout
    {
        [SerializeField] private LayoutType _layoutType = LayoutType.vertical;
        [SerializeField] private float _spacing = 0;
        [SerializeField] private Vector2 _gridSpacing = Vector2.zero;
        [SerializeField] private Vector2 _cellSize = new Vector2(100, 100);
        /// <summary>
        /// x is left, y right, z top, w bottom.
        /// </summary>
        [SerializeField] private Vector4 _margins = default;

        public bool active { get { return enabled; } set { enabled = value; } }
        Transform IGameObject.transform => transform;
        GameObject IGameObject.gameObject => gameObject;
        bool IGameObject.enabled { get { return enabled; } set { enabled = value; } }
        public RectTransform rectTransform => transform as RectTransform;
        public float spacing { get { return _spacing; } set { _spacing = value; } }
        public Vector2 gridSpacing { get { return _gridSpacing; } set { _gridSpacing = value; } }
        public Vector2 cellSize { get { return _cellSize; } set { _cellSize = value; } }
        public LayoutType layoutType { get { return _layoutType; } set { _layoutType = value; } }
        public float leftMargin => _margins.x;
        public float rightMargin => _margins.y;
        public float topMargin => _margins.z;
        public float bottomMargin => _margins.w;

        public void Rebuild()
        {
            // The first pass sums the flexible sizes so each element can take its share. Both
            // passes must skip the same children, or the shares will not add up.
            Vector2 totalFlexible = Vector2.zero;
            foreach (Transform child in transform)
            {
                var element = child.GetComponent<IUIManualLayoutElement>();
                // activeSelf is used, so a child counts by its own flag whatever its parents'
                // state.
                if (element != null && child.gameObject.activeSelf && !element.ignoreLayout)
                {
                    totalFlexible += element.flexibleSize;
                }
            }

            // Placement starts at the left and top margins.
            Vector2 offset = new Vector2(_margins.x, _margins.z);
            int index = 0;
            foreach (Transform child in transform)
            {
                var element = child.GetComponent<IUIManualLayoutElement>();
                if (element == null || !child.gameObject.activeSelf || element.ignoreLayout)
                {
                    continue;
                }

                // index counts only the elements actually laid out.
                Vector2 size = element.Rebuild(_layoutType, rectTransform.sizeDelta, offset, _margins, totalFlexible, index++);
                // Example, vertical with spacing 10: heights 30 and 50 place the second element at
                // top margin + 40. In a grid the offset is not advanced; each element places
                // itself from its index.
                if (_layoutType == LayoutType.horizontal)
                {
                    offset.x += size.x + _spacing;
                }
                else if (_layoutType == LayoutType.vertical)
                {
                    offset.y += size.y + _spacing;
                }
            }
        }
    }
}
