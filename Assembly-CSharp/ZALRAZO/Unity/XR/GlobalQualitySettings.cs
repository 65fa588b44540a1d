/*
 * Keeps rendering-quality choices as static fields behind notifying properties: a quality level
 * index, an effects switch, anti-aliasing options, and on/off flags with strengths for ambient
 * occlusion, bloom, color grading and auto exposure. Each setter only stores its value and raises
 * OnSettingsChanged with its accessor name and the new value. None of the setters touch Unity
 * rendering state themselves. Reset restores every field, taking the quality index from Unity's
 * active level, and raises one event with a null key and value.
 */
using System.Reflection;
using ZALRAZO.Core;
using UnityEngine;

namespace ZALRAZO.Unity.XR {
	public static class GlobalQualitySettings {
        /// <summary>
        /// These fields have no initializers; the static constructor's Reset gives them their
        /// starting values before any property can be read.
        /// </summary>
        private static int _qualityIndex;
        private static bool _useEffects;
        private static int _antiAliasing;
        private static bool _fastMode;
        private static bool _keepAlpha;
        private static int _smaQuality;
        private static float _jitterSpread;
        private static float _sharpness;
        private static float _stationaryBlending;
        private static float _motionBlending;
        private static bool _ambientOcclusion;
        private static float _ambientOcclusionIntensity;
        private static bool _bloom;
        private static float _bloomIntensity;
        private static bool _colorGrading;
        private static float _colorGradingContrast;
        private static float _colorGradingPostExposure;
        private static float _colorGradingSaturation;
        private static float _colorGradingTemperature;
        private static bool _autoExposure;

		/// <summary>
		/// Any int is stored as given; only Reset ties this value to Unity's current quality level.
		/// </summary>
		public static int qualityIndex {
            get => _qualityIndex;
            set {
                _qualityIndex = value;
		        // GetCurrentMethod runs inside the setter, so the key is the accessor name, for
		        // example "set_qualityIndex". Listeners that match on property names must allow
		        // for the prefix.
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        /// <summary>
        /// Reset sets this to true, while the ambient occlusion, bloom, color grading and auto
        /// exposure flags all start false.
        /// </summary>
        public static bool useEffects {
            get => _useEffects;
            set {
                _useEffects = value;
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static int antiAliasing {
            get => _antiAliasing;
            set {
                _antiAliasing = value;
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static bool fastMode {
            get => _fastMode;
            set {
                _fastMode = value;
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static bool keepAlpha {
            get => _keepAlpha;
            set {
                _keepAlpha = value;
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static int smaQuality {
            get => _smaQuality;
            set {
                _smaQuality = value;
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        /// <summary>
        /// Reset defaults are jitter spread 0.75, sharpness 0.25, and 0.95 for both stationary and
        /// motion blending.
        /// </summary>
        public static float jitterSpread {
            get => _jitterSpread;
            set {
                _jitterSpread = value;
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static float sharpness {
            get => _sharpness;
            set {
                _sharpness = value;
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static float stationaryBlending {
            get => _stationaryBlending;
            set {
                _stationaryBlending = value;
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static float motionBlending {
            get => _motionBlending;
            set {
                _motionBlending = value;
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static bool ambientOcclusion {
            get => _ambientOcclusion;
            set {
                _ambientOcclusion = value;
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        /// <summary>
        /// Stored separately from the ambientOcclusion flag, so turning the flag off and on again
        /// keeps the last intensity; Reset sets 0.8.
        /// </summary>
        public static float ambientOcclusionIntensity {
            get => _ambientOcclusionIntensity;
            set {
                _ambientOcclusionIntensity = value;
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static bool bloom {
            get => _bloom;
            set {
                _bloom = value;
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        /// <summary>
        /// Reset sets 3.5; like the other strengths, this value is kept independently of its on/off
        /// flag.
        /// </summary>
        public static float bloomIntensity {
            get => _bloomIntensity;
            set {
                _bloomIntensity = value;
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static bool colorGrading {
            get => _colorGrading;
            set {
                _colorGrading = value;
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        /// <summary>
        /// Reset defaults are contrast 5, post exposure 0, saturation 10 and temperature 0. These
        /// four values are separate from the colorGrading flag, and each raises its own event.
        /// </summary>
        public static float colorGradingContrast {
            get => _colorGradingContrast;
            set {
                _colorGradingContrast = value;
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static float colorGradingPostExposure {
            get => _colorGradingPostExposure;
            set {
                _colorGradingPostExposure = value;
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static float colorGradingSaturation {
            get => _colorGradingSaturation;
            set {
                _colorGradingSaturation = value;
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static float colorGradingTemperature {
            get => _colorGradingTemperature;
            set {
                _colorGradingTemperature = value;
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static bool autoExposure {
            get => _autoExposure;
            set {
                _autoExposure = value;
		        OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        /// <summary>
        /// Handlers receive either an accessor name with the new value, or null and null after
        /// Reset. The invocation runs the handlers synchronously inside the setter call.
        /// </summary>
        public static event GenericKeyedEvent OnSettingsChanged;

        internal static void ClearEvent() {
            OnSettingsChanged = null;
        }

        /// <summary>
        /// This runs once, before first use of any member, so no handler exists yet and Reset here
        /// only fills the fields.
        /// </summary>
        static GlobalQualitySettings() {
            Reset();
        }

        /// <summary>
        /// Writes the fields directly instead of going through the properties, so listeners get one
        /// combined notification rather than one per setting.
        /// </summary>
        internal static void Reset() {
            // Reads Unity's currently active quality level, so this default follows whatever level
            // is active when Reset runs.
            _qualityIndex = QualitySettings.GetQualityLevel();
            _useEffects = true;
            _fastMode = false;
            _keepAlpha = false;
            _smaQuality = 2;
            _jitterSpread = 0.75f;
            _sharpness = 0.25f;
            _stationaryBlending = 0.95f;
            _motionBlending = 0.95f;
            _antiAliasing = 0;
            _ambientOcclusion = false;
            _ambientOcclusionIntensity = 0.8f;
            _bloom = false;
            _bloomIntensity = 3.5f;
            _colorGrading = false;
            _colorGradingContrast = 5;
            _colorGradingPostExposure = 0;
            _colorGradingSaturation = 10;
            _colorGradingTemperature = 0;
            _autoExposure = false;
            OnSettingsChanged?.Invoke(null, null);
        }
    }
}
