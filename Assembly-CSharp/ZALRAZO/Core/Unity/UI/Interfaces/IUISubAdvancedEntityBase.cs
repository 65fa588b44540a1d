using UnityEngine.EventSystems;

namespace ZALRAZO.Core.Unity.UI.Interfaces
{
    /// <summary>
    /// Sub-element contract. Init is meant to be called to initialise the GameObject before it
    /// handles input.
    /// </summary>
    public interface IUISubAdvancedEntityBase : IUIBehaviour
    {
        #region methods

        /// <summary>
        /// Méthode a appeler pour initialiser le GameObject.
        /// </summary>
        void Init();

        /// <summary>
        /// Applique la prise en charge de l'option "RayCast desactivé s'il est décoché".
        /// </summary>
        /// <param name="state">Affichage ou pas de l'image.</param>
        void SetGraphicActive(bool state);

        #region ui events

        /// <summary>
        /// Signatures match Unity's EventSystems pointer handler methods, taking the same
        /// PointerEventData.
        /// </summary>
        void OnPointerEnter(PointerEventData ped);

        /// <summary>
        /// Keyboard or gamepad navigation input.
        /// </summary>
        void OnMove(AxisEventData aed);

        void OnPointerExit(PointerEventData ped);

        void OnPointerUp(PointerEventData ped);

        void OnPointerDown(PointerEventData ped);

        void OnPointerClick(PointerEventData ped);

        #endregion

        #endregion
    }
}
