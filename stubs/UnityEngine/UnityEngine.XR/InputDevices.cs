// Stand-in for Unity's UnityEngine.XR input devices: no headset or controller is connected; a test can connect one with InputDevices.Connect and set its feature values.
using System;
using System.Collections.Generic;

namespace UnityEngine.XR
{
	public static class InputDevices
	{
		internal class Device
		{
			public string name;
			public InputDeviceCharacteristics characteristics;
			public readonly Dictionary<string, object> features = new Dictionary<string, object>();
		}

		static readonly List<Device> _devices = new List<Device>();

		public static event Action<InputDevice> deviceConnected;

		public static void GetDevices(List<InputDevice> inputDevices) => GetDevicesWithCharacteristics(0, inputDevices);

		public static void GetDevicesWithCharacteristics(InputDeviceCharacteristics desiredCharacteristics, List<InputDevice> inputDevices)
		{
			inputDevices.Clear();
			foreach (Device device in _devices)
				if ((device.characteristics & desiredCharacteristics) == desiredCharacteristics)
					inputDevices.Add(new InputDevice(device));
		}

		public static InputDevice GetDeviceAtXRNode(XRNode node)
		{
			// Here any node other than Head or LeftHand is looked up as a right-hand controller.
			// Unity returns the device at that node.
			InputDeviceCharacteristics wanted = node == XRNode.Head ? InputDeviceCharacteristics.HeadMounted
				: InputDeviceCharacteristics.Controller | (node == XRNode.LeftHand ? InputDeviceCharacteristics.Left : InputDeviceCharacteristics.Right);
			Device found = _devices.Find(d => (d.characteristics & wanted) == wanted);
			return new InputDevice(found);
		}

		/// <summary>Test hooks: connect a device (raises deviceConnected) / remove every device.</summary>
		public static InputDevice Connect(string name, InputDeviceCharacteristics characteristics)
		{
			var device = new Device { name = name, characteristics = characteristics };
			_devices.Add(device);
			deviceConnected?.Invoke(new InputDevice(device));
			return new InputDevice(device);
		}

		public static void DisconnectAll() => _devices.Clear();

		internal static bool IsConnected(Device device) => _devices.Contains(device);
	}

	public struct InputDevice
	{
		readonly InputDevices.Device _device;

		internal InputDevice(InputDevices.Device device) { _device = device; }

		public bool isValid => _device != null && InputDevices.IsConnected(_device);
		public string name => _device?.name;
		public InputDeviceCharacteristics characteristics => _device != null ? _device.characteristics : 0;

		public bool TryGetFeatureValue(InputFeatureUsage<bool> usage, out bool value) => TryGet(usage.name, out value);
		public bool TryGetFeatureValue(InputFeatureUsage<float> usage, out float value) => TryGet(usage.name, out value);
		public bool TryGetFeatureValue(InputFeatureUsage<Vector2> usage, out Vector2 value) => TryGet(usage.name, out value);
		/// <summary>
		/// Always false with default capabilities in this stub. Unity reports what the connected
		/// device supports.
		/// </summary>
		public bool TryGetHapticCapabilities(out HapticCapabilities capabilities) { capabilities = default; return false; }
		public bool SendHapticImpulse(uint channel, float amplitude, float duration) => false;

		/// <summary>Test hook: the value the device reports for a usage.</summary>
		public void SetFeatureValue<T>(InputFeatureUsage<T> usage, T value) => _device.features[usage.name] = value;

		bool TryGet<T>(string usage, out T value)
		{
			if (isValid && _device.features.TryGetValue(usage, out object stored) && stored is T typed)
			{
				value = typed;
				return true;
			}
			value = default;
			return false;
		}
	}

	[Flags]
	public enum InputDeviceCharacteristics : uint
	{
		HeadMounted = 1, TrackedDevice = 32, Controller = 64, Left = 256, Right = 512
	}

	public struct InputFeatureUsage<T>
	{
		public InputFeatureUsage(string usageName) { name = usageName; }

		public string name { get; }
	}

	public static class CommonUsages
	{
		public static readonly InputFeatureUsage<bool> primaryButton = new InputFeatureUsage<bool>("PrimaryButton");
		public static readonly InputFeatureUsage<bool> secondaryButton = new InputFeatureUsage<bool>("SecondaryButton");
		public static readonly InputFeatureUsage<bool> menuButton = new InputFeatureUsage<bool>("MenuButton");
		public static readonly InputFeatureUsage<bool> triggerButton = new InputFeatureUsage<bool>("TriggerButton");
		public static readonly InputFeatureUsage<float> trigger = new InputFeatureUsage<float>("Trigger");
		public static readonly InputFeatureUsage<float> grip = new InputFeatureUsage<float>("Grip");
		public static readonly InputFeatureUsage<float> batteryLevel = new InputFeatureUsage<float>("BatteryLevel");
		public static readonly InputFeatureUsage<Vector2> primary2DAxis = new InputFeatureUsage<Vector2>("Primary2DAxis");
	}

	public struct HapticCapabilities
	{
		public bool supportsImpulse { get; set; }
	}
}
