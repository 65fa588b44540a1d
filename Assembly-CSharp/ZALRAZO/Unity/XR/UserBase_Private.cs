/*
 * Private state for the rest of the partial UserBase: locomotion bookkeeping, the raycast epsilon,
 * JSON version numbers and the loaded manifests.
 */
using ZALRAZO.Unity.XR.UserInventory;
using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR {
    public abstract partial class UserBase {

        /// <summary>
        /// Static, so one path is shared by all UserBase instances; OnDestroy resets it to null.
        /// </summary>
        static string _userPath = null;

        Vector3 _direction;

        bool _headingBody;

        protected Vector3 _previousPosition;



        Vector3 _clipHitPoint;

        #region Locomotion Privates
        /// <summary>
        /// Raycast epsilon is used to precisely move the raycast origin above the ground under the player.
        /// </summary>
        private const float __RAYCAST_EPSILON = 0.005f;

        /// <summary>
        /// A _fallingTime of 0 means not falling; _initialPos is the height where the current fall
        /// began.
        /// </summary>
        float _fallingTime;
        float _initialPos;
        #endregion

        const int __NO_LAYER = -1;

        const int __JSON_USER_VERSION = 1;
        const int __JSON_EDITOR_SETTINGS_VERSION = 1;
        const int __JSON_USER_SETTINGS_VERSION = 1;

        [field: NonSerialized]
        public UserManifest.Data manifestData { get; set; }

        [field: NonSerialized]
        public ClassManifest.Data classManifestData { get; set; }
    }
}
