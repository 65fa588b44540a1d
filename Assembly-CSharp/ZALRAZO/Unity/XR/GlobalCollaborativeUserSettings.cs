/*
 * Keeps translation speed, rotation speed, a ghost-mode flag and an integer view type in static
 * fields behind properties. Each setter stores its value, then notifies OnSettingsChanged with its
 * accessor name and the value. Reset restores 2, 8, false and 1, then sends a single notification
 * with a null key and value.
 */
using System.Reflection;
using ZALRAZO.Core;

namespace ZALRAZO.Unity.XR {
	public static class GlobalCollaborativeUserSettings {
        private static float _translateSpeed = 2;
        private static float _rotateSpeed = 8;
        private static bool _ghostMode = false;
        private static int _viewType = 1;

		public static float translateSpeed {
            get => _translateSpeed;
            set {
                _translateSpeed = value;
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

        public static bool ghostMode {
            get => _ghostMode;
            set {
                _ghostMode = value;
                OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static int viewType {
            get => _viewType;
            set {
                _viewType = value;
                OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static event GenericKeyedEvent OnSettingsChanged;

        /// <summary>
        /// Drops every subscriber at once, so a later setter or Reset notifies nobody until
        /// handlers are added again.
        /// </summary>
        internal static void ClearEvent() {
            OnSettingsChanged = null;
        }

        /// <summary>
        /// Type initialization finishes before any handler can be added, so this Reset only fills
        /// the fields and its event invocation finds no subscribers.
        /// </summary>
        static GlobalCollaborativeUserSettings() {
            Reset();
        }

        internal static void Reset() {
            _translateSpeed = 2;
            _rotateSpeed = 8;
            _ghostMode = false;
            _viewType = 1;
            OnSettingsChanged?.Invoke(null, null);
        }
    }
}
