/*
 * Contract for an element placed by a manual layout. It holds fixed and flexible sizes, can opt
 * out of the layout, references its parent layout and is positioned through Rebuild.
 */
using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.UI.Interfaces;

namespace ZALRAZO.Unity.XR.UI
{
    /// <summary>
    /// Interface for UIManualLayoutElement. Defines the necessary components to support UIManualLayout usage.
    /// </summary>
    public interface IUIManualLayoutElement : IUIBehaviour, IGameObject, IActivable, IPivot
    {
        #region Properties
        Canvas selfCanvas { get; }
        CanvasGroup selfCanvasGroup { get; }
        Vector2 flexibleSize { get; set; }
        Vector2 fixedSize { get; set; }
        bool ignoreLayout { get; set; }
        IUIManualLayout parentLayout { get; }
        #endregion

        #region Methods
        /// <summary>
        /// The caller supplies the layout type, the parent size, a position offset, the margins
        /// packed in a Vector4, the total flexible size and this element's index.
        /// </summary>
        Vector2 Rebuild(LayoutType layoutType, Vector2 parentSize, Vector2 positionOffset, Vector4 margins, Vector2 totalFlexibleSize, int layoutIndex);
        void ForceResetCachedValues();
        void AssignCachedComponents();
        #endregion
    }
}
