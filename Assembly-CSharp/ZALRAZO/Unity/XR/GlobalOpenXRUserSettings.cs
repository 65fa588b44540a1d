/*
 * Holds no values: it only exposes the change event, a way to drop its subscribers, and a Reset
 * that raises the event with a null key and value.
 */
using ZALRAZO.Core;

namespace ZALRAZO.Unity.XR {
	public static class GlobalOpenXRUserSettings {
        public static event GenericKeyedEvent OnSettingsChanged;

        internal static void ClearEvent() {
            OnSettingsChanged = null;
        }

        static GlobalOpenXRUserSettings() {
            Reset();
        }

        internal static void Reset() {
            OnSettingsChanged?.Invoke(null, null);
        }
    }
}
