/*
 * Contract for a UI element that combines IGameObject and IActivable and exposes its
 * RectTransform.
 */
using ZALRAZO.Core.Unity.Interfaces;
using UnityEngine;

namespace ZALRAZO.Core.Unity.UI.Interfaces
{
    public interface IUIBehaviour : IGameObject, IActivable
    {
        #region properties

        /// <summary>
        /// Unity transform that holds this element's layout rectangle.
        /// </summary>
        RectTransform rectTransform { get; }

        #endregion
    }
}
