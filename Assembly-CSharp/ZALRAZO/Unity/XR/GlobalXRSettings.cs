/*
 * Holds XR interaction settings: drag sensitivity, snapping rotation speed, grab and click
 * toggles, grab radius, default ray length and blink timing. Most setters push the change outward
 * as soon as it is set, by updating Unity's EventSystem drag threshold, sending a NotifyManager
 * message or writing the distance into registered devices, and then raise OnSettingsChanged. Reset
 * assigns through the properties, so all of those side effects run, including once during the
 * static constructor.
 */
using System.Reflection;
using ZALRAZO.Core;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.XR {
	public static class GlobalXRSettings {
		/// <summary>
		/// These equal the defaults Reset gives sensitivityDrag and snappingRotationSpeed; the
		/// setters do not clamp to them.
		/// </summary>
		public const int MIN_DRAG_VALUE = 65;
		public const int MIN_ROTATION_VALUE = 20;
		private static float _sensitivityDrag;
		private static float _snappingRotationSpeed;
        private static bool _activateGrab = false;
        private static float _grabRadius;
        private static bool _activateClick = true;
        private static float _defaultRayLength = 2;

		public static float sensitivityDrag {
            get => _sensitivityDrag;
            set {
                _sensitivityDrag = value;
                if (EventSystem.current != null) {
                    // pixelDragThreshold is an int, so the float is truncated: 65.9 becomes 65.
                    // With no current EventSystem, only the stored value changes.
                    EventSystem.current.pixelDragThreshold = (int) value;
                }
                OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }
        public static float snappingRotationSpeed {
            get => _snappingRotationSpeed;
            set {
                _snappingRotationSpeed = value;
                NotifyManager.SendMessage(null, Message.SNAPPING_CHANGE_ROTATION_SPEED, value);
                OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }
        /// <summary>
        /// Plain auto-properties: setting them sends no message and raises no OnSettingsChanged
        /// event.
        /// </summary>
        public static float blinkFrequency { get; set; }
        public static float blinkMaxTime { get; set; }

        public static bool activateGrab
        {
            get => _activateGrab;
            set
            {
                _activateGrab = value;
                NotifyManager.SendMessage(null, Message.GRAB_STATE_CHANGED, value);
                OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }
        public static float grabRadius
        {
            get => _grabRadius;
            set
            {
                _grabRadius = value;
				// Only devices registered at this moment that allow distance changes get the new
				// radius; devices registered later are not reached by this setter.
				foreach (IUserDevice device in DeviceInstances.instance.registeredDevices) {
                    if (device.grab.changeDistanceAllowed) {
                        device.grab.radius = value;
                    }
                }
                OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static bool activateClick
        {
            get => _activateClick;
            set
            {
                _activateClick = value;
                NotifyManager.SendMessage(null, Message.CLICK_STATE_CHANGED, value);
                OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }
        public static float defaultRayLength
        {
            get => _defaultRayLength;
            set
            {
                _defaultRayLength = value;
				foreach (IUserDevice device in DeviceInstances.instance.registeredDevices) {
                    if (device.click.changeDistanceAllowed) {
                        device.click.distance = value;
                    }
                }
                OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static event GenericKeyedEvent OnSettingsChanged;

        internal static void ClearEvent() {
            OnSettingsChanged = null;
        }

		static GlobalXRSettings() {
            Reset();
        }

		/// <summary>
		/// Raises no null-key event. Listeners instead get one OnSettingsChanged per notifying
		/// property, six in all and in this order; the two blink values raise none. During type
		/// initialization those events find no subscribers, but the NotifyManager messages are
		/// still sent.
		/// </summary>
		internal static void Reset() {
            activateGrab = false;
            activateClick = true;
            sensitivityDrag = 65;
            defaultRayLength = 2;
            grabRadius = 0.1f;
            snappingRotationSpeed = 20;
            blinkFrequency = 0.3f;
            blinkMaxTime = 5;
        }
	}
}
