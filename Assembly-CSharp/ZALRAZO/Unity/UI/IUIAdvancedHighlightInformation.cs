/*
 * Contract for an activatable UI element that reacts to pointer enter and exit, shows text, and is
 * updated through DoUpdate with a time value.
 */
using ZALRAZO.Core.Unity.Interfaces;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.UI
{
    public interface IUIAdvancedHighlightInformation : IGameObject, IActivable, IPointerEnterHandler, IPointerExitHandler
    {
        #region PROPERTIES
        string text { get; set; }
        #endregion

        #region MEHTODS
        void DoUpdate(float time);
        #endregion
    }
}
