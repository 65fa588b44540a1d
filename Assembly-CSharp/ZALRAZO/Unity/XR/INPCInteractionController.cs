using ZALRAZO.Core;
using System;
using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A controller handles all the interactions of a NPC character.
    /// </summary>
    public interface INPCInteractionController : IGameObject
    {
        #region Properties
        /// <summary>
        /// Look-at target of the current interaction; it may be null when no interaction is
        /// running.
        /// </summary>
        public Transform currentInteractionObjectLookAtTarget { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Initialises the controller.
        /// </summary>
        public void Init();
        /// <summary>
        /// Starts the interaction with the given index in the interaction list.
        /// </summary>
        /// <param name="index"> The index of the interaction. </param>
        public void StartInteraction(Int32 index);
        /// <summary>
        /// Pauses the interaction with the given index in the interaction list.
        /// </summary>
        /// <param name="index"> The index of the interaction. </param>
        public void PauseInteraction(Int32 index);
        /// <summary>
        /// Resumes the interaction with the given index in the interaction list.
        /// </summary>
        /// <param name="index"> The index of the interaction. </param>
        public void ResumeInteraction(Int32 index);
        /// <summary>
        /// Stops the interaction with the given index in the interaction list.
        /// </summary>
        /// <param name="index"> The index of the interaction. </param>
        public void StopInteraction(Int32 index);
        /// <summary>
        /// Starts the interaction with the given name.
        /// </summary>
        /// <param name="name"> The name of the InteractionData. </param>
        public void StartInteraction(String name);
        /// <summary>
        /// Pauses the interaction with the given name.
        /// </summary>
        /// <param name="name"> The name of the InteractionData. </param>
        public void PauseInteraction(String name);
        /// <summary>
        /// Resumes the interaction with the given name.
        /// </summary>
        /// <param name="name"> The name of the InteractionData. </param>
        public void ResumeInteraction(String name);
        /// <summary>
        /// Stops the interaction with the given name.
        /// </summary>
        /// <param name="name"> The name of the InteractionData. </param>
        public void StopInteraction(String name);
        /// <summary>
        /// Pauses all running interactions.
        /// </summary>
        public void PauseAllInteractions();
        /// <summary>
        /// Resumes all paused interactions.
        /// </summary>
        public void ResumeAllInteractions();
        /// <summary>
        /// Stops all running and paused interaction.
        /// </summary>
        public void StopAllInteractions();
        #endregion


        #region Delegates/Events
        /// <summary>
        /// Event that is triggered wen the interaction were started.
        /// Includes the interactions IK gameobject and the RagdollUtility of the interacting character in the character creator.
        /// </summary>
        public event MonoObjectsEvent InteractionStartEvent;
        /// <summary>
        /// Event that is triggered wen the interaction were paused.
        /// Includes the interactions IK gameobject and the RagdollUtility of the interacting character in the character creator.
        /// </summary>
        public event MonoObjectsEvent InteractionPauseEvent;
        /// <summary>
        /// Event that is triggered wen the interaction were resumed.
        /// Includes the interactions IK gameobject and the RagdollUtility of the interacting character in the character creator.
        /// </summary>
        public event MonoObjectsEvent InteractionResumeEvent;
        /// <summary>
        /// Event that is triggered wen the interaction were stopped.
        /// Includes the interactions IK gameobject and the RagdollUtility of the interacting character in the character creator.
        /// </summary>
        public event MonoObjectsEvent InteractionStopEvent;
        #endregion
    }
}
