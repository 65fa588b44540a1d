/*
 * Contract for a grounding IK wrapper that is bound to another IK wrapper, blends by a weight,
 * filters by a layer mask and can destroy its components.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Wrapper interface for GrounderIK.
    /// </summary>
    public interface IGrounderIK_Wrapper : IGameObject
    {
        #region Properties
        System.Type instanceType { get; }
        IIK_Wrapper ik { get; set; }
        float weight { get; set; }
        LayerMask layers { get; set; }
        #endregion
        #region Methods
        void DestroyComponents();
        #endregion
    }
}
