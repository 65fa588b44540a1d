using UnityEngine;
using UnityEngine.Events;
using ZALRAZO.Core.Unity.Interfaces;


namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Wrapper interface for BipedIK.
    /// </summary>
    public interface IBipedIK_Wrapper : IIK_Wrapper, IGameObject
    {
        #region Properties
        /// <summary>
        /// World position to look at; used when lookAtTarget is not set.
        /// </summary>
        Vector3 IKPosition { get; set; }
        /// <summary>
        /// Transform that specifies where the character should be looking at.
        /// Note that not all spine and head transforms are being used on base BipedIK component. Use the custom TMS36_IK component to apply all posible new features.
        /// If you want to make it look at a game object, assign it's transform to this on- and IKPosition off-.
        /// </summary>
        /// <value> Transform with the point location for where the character will look at. </value>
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
        #endregion
    }
}
