/*
 * Shared contract for IK wrappers. It exposes the wrapped component's runtime type and the
 * humanoid bone transforms: the root, head, pelvis, and the upper, middle and end bones of each
 * limb.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{ 
    public interface IIK_Wrapper : IGameObject
    {
        #region Properties
        System.Type instanceType { get; }

        //Main
        Transform root { get; }
        Transform head { get; }
        /// <summary>
        /// The eyes and the spine chain are the only settable bones here; every other bone
        /// transform is read-only.
        /// </summary>
        Transform[] eyes { get; set; }
        //Other
        Transform[] spine { get; set; }
        Transform pelvis { get; }
        //Left Arm
        Transform leftUpperArm { get; }
        Transform leftForeArm { get; }
        Transform leftHand { get; }
        //Right Arm
        Transform rightUpperArm { get; }
        Transform rightForeArm { get; }
        Transform rightHand { get; }
        //Left Leg
        Transform leftThigh { get; }
        Transform leftCalf { get; }
        Transform leftFoot { get; }
        //Right Leg
        Transform rightThigh { get; }
        Transform rightCalf { get; }
        Transform rightFoot { get; }
        #endregion
        #region Methods
        void DestroyComponents();
        #endregion
    }
}
