using System;
using ZALRAZO.Core;

namespace ZALRAZO.Launcher {
	/// <summary>
	/// All CAVE options changed from the options menu.
	/// </summary>
	public static class LauncherCAVEOptionsSettings {
		#region Public events
		/// <summary>
		/// Listeners receive the setter's method name as the key, such as "set_autoWarp", not the
		/// property name.
		/// </summary>
		public static event GenericKeyedEvent OnSettingsChanged;
		#endregion

		#region Object properties
		private static bool _autoWarp;
		public static bool autoWarp {
			get => _autoWarp;
			set { _autoWarp = value; OnSettingsChanged?.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, value); }
		}
		#endregion

		#region Object initialize
		/// <summary>
		/// The static constructor calls Reset, which raises OnSettingsChanged, but no listener can
		/// be subscribed yet.
		/// </summary>
		static LauncherCAVEOptionsSettings() {
			Reset();
		}
		// reset all options to default values
		internal static void Reset() {
			autoWarp = true;
		}
		#endregion
	}
}
