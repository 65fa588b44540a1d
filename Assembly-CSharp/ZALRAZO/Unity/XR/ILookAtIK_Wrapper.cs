using System;
using UnityEngine;
using UnityEngine.Events;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Wrapper interface for LookAtIK.
    /// </summary>
    public interface ILookAtIK_Wrapper : IGameObject
    {
        #region Properties
        System.Type instanceType { get; }
        /// <summary>
        /// Turns the look-at solver on or off.
        /// </summary>
        void Enable(bool value);
        //Head & Spine Data for LookAt
        Transform head { get; set; }
        Transform[] spine { set; }
        Transform[] eyes { set; }
        //Position data for LookAt
        Vector3 IKPosition { get; set; }
        Transform lookAtTarget { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Set the look at weight.
        /// </summary>
        /// <param name="weight"> The level of IK. Between 0 (animated) and 1 (IK). </param>
        /// <param name="bodyWeight"> How much will the look at target affect body?. Between 0 (animated) and 1 (IK). </param>
        /// <param name="headWeight"> How much will the look at target affect the head?. Between 0 (animated) and 1 (IK). </param>
        /// <param name="eyesWeight"> How much will the eye rotation affect each eye rotation?. Between 0 (animated) and 1 (IK). </param>
        void LookAtSetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight);
        /// <summary>
        /// Gets the root transform.
        /// </summary>
        Transform GetRoot();
        /// <summary>
        /// Removes the wrapped look-at components.
        /// </summary>
        void DestroyComponents();
        #endregion
    }
}
