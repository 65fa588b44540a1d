/*
 * Holds the launcher's user options as static properties with defaults and announces each change.
 * Each setter stores the value and raises OnSettingsChanged with the accessor's method name and
 * the new value. For a property setter that name is set_ followed by the property name, e.g.
 * set_httpTimeout. The static constructor applies the defaults through Reset, and calling Reset
 * again restores them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRAZO.Core;
using ZALRAZO.Core.Utils;

namespace ZALRAZO.Launcher {
	/// <summary>
	/// All option changed from the options menu.
	/// </summary>
	public static class LauncherOptionsSettings {
#region Public events
		public static event GenericKeyedEvent OnSettingsChanged;
#endregion

#region Object properties
		private static string _vrTools;
		public static string vrTools {
			get => _vrTools;
			set { _vrTools = value; OnSettingsChanged?.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, value); }
		}

		/// <summary>
		/// The null initializer is replaced by string.Empty as soon as the static constructor runs
		/// Reset.
		/// </summary>
		private static string _partner = null;
		public static string partner {
			get => _partner;
			set { _partner = value; OnSettingsChanged?.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, value); }
		}

		private static int _httpTimeout;
		public static int httpTimeout {
			get => _httpTimeout;
			set { _httpTimeout = value; OnSettingsChanged?.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, value); }
		}

		private static bool _launchOnStart;
		public static bool launchOnStart {
			get=>_launchOnStart;
			set { _launchOnStart = value; OnSettingsChanged?.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, value); }
		}

		private static bool _checkForUpdates;
		public static bool checkForUpdates {
			get => _checkForUpdates;
			set { _checkForUpdates = value; OnSettingsChanged?.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, value);}
		}

		private static bool _useVulcan;
		public static bool useVulcan {
			get => _useVulcan;
			set { _useVulcan = value; OnSettingsChanged?.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, value); }
		}

		private static bool _autoStartVRTools;
		public static bool autoStartVRTools {
			get=>_autoStartVRTools;
			set { _autoStartVRTools = value; OnSettingsChanged?.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, value); }
		}

		private static bool _checkAutonomousHeadset;
		public static bool checkAutonomousHeadset {
			get => _checkAutonomousHeadset;
			set { _checkAutonomousHeadset = value; OnSettingsChanged?.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, value); }
		}

		private static bool _autoCloseLauncher;
		public static bool autoCloseLauncher {
			get => _autoCloseLauncher;
			set { _autoCloseLauncher = value; OnSettingsChanged?.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, value); }
		}

		private static bool _useLastLicenseCheck;
		public static bool useLastLicenseCheck {
			get => _useLastLicenseCheck;
			set { _useLastLicenseCheck = value; OnSettingsChanged?.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, value); }
		}

		private static long _lastLicenseCheck;
		public static long lastLicenseCheck {
			// When useLastLicenseCheck is false the getter reports 0 but the stored value is kept,
			// so turning the flag back on restores it.
			get => useLastLicenseCheck ? _lastLicenseCheck : 0;
			set { _lastLicenseCheck = value; OnSettingsChanged?.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, value); }
		}

		private static long _lastUpdate;
		public static long lastUpdate {
			get => _lastUpdate;
			set { _lastUpdate = value; OnSettingsChanged?.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, value); }
		}

		/// <summary>
		/// Created by its initializer before the static constructor body runs, so Reset can clear
		/// it. Adding or removing entries raises no OnSettingsChanged; only assigning a new
		/// dictionary does.
		/// </summary>
		private static Dictionary<string, string> _projectorIPs = new Dictionary<string, string>();
		public static Dictionary<string, string> projectorIPs {
			get => _projectorIPs;
			set { _projectorIPs = value; OnSettingsChanged?.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, value); }
		}
#endregion

#region Object initialize
		static LauncherOptionsSettings(){
			Reset();
		}
		// reset all options to default values
		internal static void Reset() {
			// Assigned through the field, so resetting lastUpdate raises no event, unlike the
			// options below.
			_lastUpdate = -1;
			partner = string.Empty;
			httpTimeout = 5;
			launchOnStart = true;
			checkForUpdates = true;
			autoStartVRTools = true;
			useVulcan = false;
			checkAutonomousHeadset = false;
			autoCloseLauncher = false;
			// Set before lastLicenseCheck, and the stored check time becomes 0 either way.
			useLastLicenseCheck = true;
			lastLicenseCheck = 0;
			vrTools = string.Empty;
			// Cleared in place, so no event fires, and any code holding this dictionary sees it
			// empty.
			projectorIPs.Clear();
		}
#endregion
	}
}
