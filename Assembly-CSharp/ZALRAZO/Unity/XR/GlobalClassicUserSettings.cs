/*
 * Keeps two process-wide movement speeds in static fields. Each setter stores its value and raises
 * OnSettingsChanged with a key. Reset restores 2 and 8 and raises the event with a null key and
 * value, meaning every setting changed.
 */
using System.Reflection;
using ZALRAZO.Core;

namespace ZALRAZO.Unity.XR {
	public static class GlobalClassicUserSettings {
        private static float _translateSpeed = 2;
        private static float _rotateSpeed = 8;

		public static float translateSpeed {
            get => _translateSpeed;
            set {
                _translateSpeed = value;
                // Inside a setter GetCurrentMethod returns the accessor itself, so listeners
                // receive the key "set_translateSpeed", not the bare property name.
                OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static float rotateSpeed {
            get => _rotateSpeed;
            set {
                _rotateSpeed = value;
                OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static event GenericKeyedEvent OnSettingsChanged;

        internal static void ClearEvent() {
            OnSettingsChanged = null;
        }

        static GlobalClassicUserSettings() {
            Reset();
        }

        internal static void Reset() {
            _translateSpeed = 2;
            _rotateSpeed = 8;

            OnSettingsChanged?.Invoke(null, null);
        }
    }
}
