using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// An controller that allows triggering the interactions of a NPC character.
    /// </summary>
    public interface INPCInteractionTriggerController_Wrapper : IGameObject
    {
        #region Properties
        #endregion

        #region Methods
        /// <summary>
        /// Triggers the play trigger to start of resume the interaction.
        /// </summary>
        public void PlayInteraction();
        #endregion
    }
}
