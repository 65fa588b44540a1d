/*
 * Helpers that turn configuration strings into XR targets and identifiers into display names.
 */
using System;
using ZALRAZO.Core.Utils;
using static ZALRAZO.Unity.XR.Manifest;
using UnityEngine;

namespace ZALRAZO.Launcher {
	public static class LauncherUtils {
		#region Public Methods

		public static Target SystemTargetFromString(string input) {
			Target value = Target.Unknown;

			// Enum.TryParse tries the exact enum name first and also accepts numeric strings. Only
			// when that fails is the lower-cased input matched, so "OPENXR" or "RIFT" still map.
			if (!Enum.TryParse(input, out value) && !string.IsNullOrEmpty(input)) {
				switch (input.ToLower()) {
					case "classic": {
						value = Target.Classic;
						break;
					}
					case "rift": {
						value = Target.Rift;
						break;
					}
					case "vive": {
						value = Target.Vive;
						break;
					}
					case "openxr":
						value = Target.OpenXR;
						break;
					case "autonomous": {
						value = Target.Autonomous;
						break;
					}
					case "cave": {
						value = Target.Cave;
						break;
					}
					case "resources": {
						value = Target.Resources;
						break;
					}
				}
			}

			return value;
		}

		/// <summary>
		/// Display form of an identifier: capitalised, with a space where a lower-case letter meets an upper-case one ("openXR" gives "Open XR").
		/// </summary>
		public static string FormatName(string input) {
			if (string.IsNullOrEmpty(input)) return input;
			// Only the first character is upper-cased, and runs of capitals are not split:
			// "openXRTools" gives "Open XRTools".
			return char.ToUpper(input[0]) + System.Text.RegularExpressions.Regex.Replace(input.Substring(1), "(?<=[a-z])(?=[A-Z])", " ");
		}
		#endregion
	}
}
