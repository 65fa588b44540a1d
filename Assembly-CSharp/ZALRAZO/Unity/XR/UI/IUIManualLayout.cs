using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.UI.Interfaces;
using UnityEngine;

namespace ZALRAZO.Unity.XR.UI
{
    /// <summary>
    /// Defines the types of layouts for a ManualLayout
    /// </summary>
    public enum LayoutType
    {
        horizontal,
        vertical,
        grid
    }

    /// <summary>
    /// Defines a ManualLayout
    /// </summary>
    public interface IUIManualLayout : IUIBehaviour, IGameObject, IActivable, IMargin
    {
        #region Properties
        /// <summary>
        /// Gap between children in horizontal and vertical layouts; gridSpacing and cellSize apply
        /// to the grid layout.
        /// </summary>
        float spacing { get; set; }
        Vector2 gridSpacing { get; set; }
        Vector2 cellSize { get; set; }
        LayoutType layoutType { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Recomputes child placement; call it after changing spacing, type or children.
        /// </summary>
        void Rebuild();
        #endregion
    }
}
