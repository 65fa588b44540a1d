/*
 * Contract for a VR full-body IK wrapper. It exposes the head and root transforms and the stepping
 * tuning values, and has calls to bind, reset, weight and calibrate the solver against head and
 * hand targets.
 */
using UnityEngine;
using UnityEngine.Events;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Wrapper interface for VRIK.
    /// </summary>
    public interface IVRIK_Wrapper : IGameObject
    {
        #region Properties
        Transform head { get; }
        Transform root { get; }
        float footDistance { get; set; }
        float stepThreshold { get; set; }
        float angleThreshold { get; set; }
        float comAngleMlp { get; set; }
        float maxVelocity { get; set; }
        float velocityFactor { get; set; }
        float stepSpeed { get; set; }
        #endregion
        #region Methods
        void SetSolverData(Transform headTarget, Transform leftArmTarget, Transform rightArmTarget);
        void ResetSolver();
        void SetSolverLeftArmWeights(float weight);
        void SetSolverRightArmWeights(float weight);
        /// <summary>
        /// Takes the right-arm target before the left, the reverse of SetSolverData's order, so
        /// arguments copied between the two calls must be swapped.
        /// </summary>
        void Calibrate(Transform headTarget, Transform rightArmTarget, Transform leftArmTarget);
        #endregion
    }
}
