/*
 * Keeps a shared registry of user devices behind a lazily created singleton component. Register
 * and Unregister change the list and raise matching events. The queries filter by type and skip
 * entries reported destroyed. Every static member goes through the instance property.
 */
using System;
using System.Collections.Generic;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Unity.XR;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	[ZALRAZOCustomEditor]
	public class DeviceInstances : CoreMonoBehaviour
	{
		private readonly List<IUserDevice> _registeredDevices = new List<IUserDevice>(100);
		private static DeviceInstances _instance;
		
		public static DeviceInstances instance
		{
			get
			{
				if (_instance.IsDestroyed())
				{
					_instance = new GameObject("DeviceInstances", typeof(DeviceInstances)).GetComponent<DeviceInstances>();
					_instance.transform.SetParent(null);
				}
				return _instance;
			}
		}

		public IUserDevice[] registeredDevices => _registeredDevices.ToArray();
		public event DeviceEvent OnNewDeviceRegistered;
		public event DeviceEvent OnNewDeviceUnregistered;

		public static void Register(IUserDevice device)
		{
			// Destroyed and duplicate devices are ignored, so a second registration raises no
			// event.
			if (!device.IsDestroyed() && !instance._registeredDevices.Contains(device))
			{
				instance._registeredDevices.Add(device);
				// Listener exceptions are logged, so the device stays registered.
				try
				{
					instance.OnNewDeviceRegistered?.Invoke(device);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
		
		public static void Unregister(IUserDevice device)
		{
			// Reads the field, not the property, so unregistering during teardown creates no new
			// instance.
			if (!_instance.IsDestroyed())
				if (!device.IsDestroyed())
				{
					instance._registeredDevices.Remove(device);
					try
					{
						instance.OnNewDeviceUnregistered?.Invoke(device);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
		}
		
		public static T GetFirstDevice<T>()
			where T : IUserDevice
		{
			// Stays default when no live device of type T is found.
			T value = default;
			for (int i = 0; i < instance._registeredDevices.Count; i++)
			{
				if (!instance._registeredDevices[i].IsDestroyed())
					if(instance._registeredDevices[i] is T foundDevice)
				{
					value = foundDevice;
					break;
				}
			}
			return value;
		}
		
		public static List<T> GetAllDevices<T>()
			where T : IUserDevice
		{
			List<T> value = new List<T>(instance._registeredDevices.Count);
			for (int i = 0; i < instance._registeredDevices.Count; i++)
			{
				if (!instance._registeredDevices[i].IsDestroyed())
					if(instance._registeredDevices[i] is T foundDevice)
				{
					value.Add(foundDevice);
				}
			}
			return value;
		}

		private void OnDestroy()
		{
			// Only the cached instance clears the field, so the next access builds a new one.
			if (_instance == this)
			{
				_instance = null;
			}
		}
	}
}
