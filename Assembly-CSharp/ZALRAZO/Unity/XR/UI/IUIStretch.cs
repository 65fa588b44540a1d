/*
 * Contract for a UI element that stretches using its pivot and margins, with fixed width and
 * height values and cached values that can be forcibly reset.
 */
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.UI.Interfaces;
using UnityEngine;

namespace ZALRAZO.Unity.XR.UI
{
    /// <summary>
    /// Interface for UIStretch.
    /// </summary>
    public interface IUIStretch : IUIBehaviour, IGameObject, IActivable, IPivot, IMargin
    {
        float fixedWidth { get; set; }
        float fixedHeight { get; set; }

        #region Methods
        void ForceResetCachedValues();
        void Stretch();
        #endregion
    }
}
