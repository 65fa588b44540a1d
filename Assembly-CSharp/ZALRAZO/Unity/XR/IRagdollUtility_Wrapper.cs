/*
 * Contract for a ragdoll wrapper that switches the ragdoll on and off and is bound to an IK
 * component held as a plain Component.
 */
using System;
using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Wrapper interface for RagdollUtility.
    /// </summary>
    public interface IRagdollUtility_Wrapper : IGameObject
    {
        #region Properties
        System.Type instanceType { get; }
        Component ik { get; set; }
        #endregion

        #region Methods
        void EnableRagdoll();
        void DisableRagdoll();
        #endregion
    }
}
