/*
 * Contract for an interaction-system wrapper that receives IK and look-at IK wrappers and raises
 * events when an interaction is triggered, paused or picks up an object.
 */
using System;
using ZALRAZO.Core;
using UnityEngine;
using UnityEngine.Events;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Wrapper interface for InteractionSystem.
    /// </summary>
    public interface IInteractionSystem_Wrapper : IGameObject
    {
        #region Properties
        System.Type instanceType { get; }
        /// <summary>
        /// These bindings are write-only and cannot be read back through this interface.
        /// </summary>
        IIK_Wrapper ik { set; }
        ILookAtIK_Wrapper lookAtIK { set; }
        #endregion

        #region Events
        event ObjectEvent OnInteractionEvent;
        event ObjectEvent OnInteractionPause;
        event ObjectEvent OnInteractionPickUp;
        #endregion

        #region Methods
        void DestroyComponents();
        #endregion
    }
}
