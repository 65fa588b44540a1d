/*
 * Groups the serializable settings and anchor types for the user, plus logging that is compiled in
 * only under DEBUG_USER. PlayerSettings raises OnHandedChange or OnHeightChange when handed or
 * height is given a different value; the other settings are plain fields with defaults.
 */
using System;
using ZALRAZO.Unity;
using ZALRAZO.Utils.Log;
using UnityEngine;

namespace ZALRAZO.Unity.XR {
    public static class User {
        [Serializable]
        public class PlayerSettings {
            #region Events
            public delegate void OnPlayerSettingsChangeDelegate();
            public event OnPlayerSettingsChangeDelegate OnHandedChange;
            public event OnPlayerSettingsChangeDelegate OnHeightChange;
            #endregion

            [SerializeField]
            private Handed _handed;
            public Handed handed {
                get {
                    return _handed;
                }
                set {
                    // Assigning the same value raises nothing. Values that Unity serialization
                    // writes into _handed bypass the setter and raise nothing either.
                    if(_handed != value) {
                        _handed = value;
                        if(OnHandedChange != null) {
                            OnHandedChange();
                        }
                    }
                }
            }

            [SerializeField]
            private float _height = 1.8f;
            public float height {
                get {
                    return _height;
                }
                set {
                    // The comparison is exact, so any different float, however close, raises
                    // OnHeightChange.
                    if(_height != value) {
                        _height = value;
                        if(OnHeightChange != null) {
                            OnHeightChange();
                        }
                    }
                }
            }

            /// <summary>
            /// Plain fields, so changing radius or maxStepHeight raises no event.
            /// </summary>
            public float radius = 0.2f;
            public float maxStepHeight = 0.5f;
        }

        [Serializable]
        public class TrackingSettings {
            public GroundOrigin groundOrigin;
            public BodyOrientation bodyOrientation;
            public float headBodyMaxAngle = 45f;
            public float headBodyMinAngle = 10f;
            public bool headIsTracked = true;
            public bool rightHandIsTracked = true;
            public bool leftHandIsTracked = true;
        }

        [Serializable()]
        public class Anchors {
            #region Fields
            [ZALRAZO.Unity.Validator.Required]
            public GameObject devices;
            [ZALRAZO.Unity.Validator.Required]
            public GameObject common;
            [ZALRAZO.Unity.Validator.Required]
            public GameObject head;
            [ZALRAZO.Unity.Validator.Required]
            public GameObject leftHand;
            [ZALRAZO.Unity.Validator.Required]
            public GameObject rightHand;
            #endregion
        }

        #region ZALRAZO.Unity
        private static ZALRAZO.Utils.Log.ILogger _logger = null;
        public static ZALRAZO.Utils.Log.ILogger logger {
            get {
                // Fetched lazily. It stays null and is looked up again on each access while no
                // ILogging implementation exists.
                if(_logger == null) {
                    ILogging logging = ZALRAZO.Utils.Implementator.Get<ILogging>();
                    if(logging != null) {
                        _logger = logging.Get("UnityLogger", "USER");
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// Calls to these methods, arguments included, are removed at compile time unless
        /// DEBUG_USER is defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_USER")]
        public static void Log(string format, params object[] paramList) {
            logger.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_USER")]
        public static void LogWarning(string format, params object[] paramList) {
            logger.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_USER")]
        public static void LogError(string format, params object[] paramList) {
            logger.Error(format, paramList);
        }
        #endregion
    }
}
