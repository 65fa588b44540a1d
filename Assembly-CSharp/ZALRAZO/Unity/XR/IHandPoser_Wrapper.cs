/*
 * Contract for a hand-posing wrapper that exposes the wrapped component's runtime type, its pose
 * root transform and a blend weight.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Wrapper interface for HandPoser.
    /// </summary>
    public interface IHandPoser_Wrapper : IGameObject
    {
        #region Properties
        System.Type instanceType { get; }
        Transform poseRoot { get; set; }
        float weight { get; set; }
        #endregion
    }
}
