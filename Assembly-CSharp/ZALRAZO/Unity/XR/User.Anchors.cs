/*
 * Serializable set of anchor GameObjects for the user; devices, common and head are marked
 * Required, while the two hands are Optional.
 */
using System;
using ZALRAZO.Core.Unity.Validator;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public static partial class User
    {
        [Serializable]
        public class Anchors
        {
            [Required]
            public GameObject devices;
            [Required]
            public GameObject common;
            [Required]
            public GameObject head;
            [Optional]
            public GameObject leftHand;
            [Optional]
            public GameObject rightHand;
        }
    }
}
