using System;
using System.Collections;

using UnityEngine;
using UnityEngine.XR;

using Unity;
using Unity.Validator;
using ZALRAZO.Utils;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Utils.IO;

#if (UNITY_ANDROID || UNITY_IOS)
using DG.Tweening.Core.Easing;
using UnityEngine.Rendering;
#endif

namespace ZALRAZO.Unity.XR
{
    public sealed class RiftUser : HeadsetUser
    {
		public override int userType => (int)XRUser.Rift;

		const int JSON_VERSION = 1;

		internal override IEnumerator StartInit()
		{
			yield return base.StartInit();
			
			// Subscribe to events
			ReplayManager.instance.OnStateChange += this.ReplayStateChange;

			var inputDevices = new System.Collections.Generic.List<InputDevice>();
			InputDevices.GetDevicesWithCharacteristics(InputDeviceCharacteristics.HeadMounted, inputDevices);
			foreach (var item in inputDevices)
			{
				InputDevices_deviceConnected(item);
			}
			InputDevices.deviceConnected += InputDevices_deviceConnected;
			OculusDebugToolsCLI.SendCommands(OculusDebugToolsCLI.DISABLE_ASW);
		}

		void InputDevices_deviceConnected(InputDevice device)
		{
			if (device.characteristics.HasFlag(InputDeviceCharacteristics.HeadMounted))
			{
				string headsetType = GetHeadsetTypeFromHeadsetName((XRUser)userType, device.name);
				if (!string.IsNullOrEmpty(headsetType))
				{
					ControllerType controllerType;
					if (Enum.TryParse(headsetType, out controllerType))
					{
						left.controllerType = controllerType;
						right.controllerType = controllerType;
					}
				}
				else
				{
					left.controllerType = ControllerType.Quest2;
					right.controllerType = ControllerType.Quest2;
				}
			}
		}

		public override void OnDestroy()
		{
			InputDevices.deviceConnected -= InputDevices_deviceConnected;

			if (ReplayManager.instance != null)
				ReplayManager.instance.OnStateChange -= ReplayStateChange;
            
            base.OnDestroy();
        }

		private void ReplayStateChange(ReplayManager.State state)
		{

		}

		protected override bool CheckLicenseSystem() => true;

		protected override string defaultFilename => "user_rift_settings";

		public override void WriteSettings(JSONNode settingsNode, JSONNode appNode)
		{
			try
			{
				if (settingsNode["version"].AsInt > JSON_VERSION)
					throw new JSON.VersionException(JSON_VERSION, settingsNode["version"].AsInt);
				settingsNode["version"].AsInt = JSON_VERSION;

				settingsNode["height"].AsFloat = playerSettings.height;

				if (appNode["version"].AsInt > JSON_VERSION)
					throw new JSON.VersionException(JSON_VERSION, appNode["version"].AsInt);
				appNode["version"].AsInt = JSON_VERSION;

				appNode["groundOrigin"] = trackingSettings.groundOrigin.ToString();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public override void ReadSettings(JSONNode settingsNode, JSONNode appNode)
		{
			try
			{
				int settingsVersion = settingsNode["version"].GetInt(0);

				if (settingsVersion > 0 && settingsVersion <= JSON_VERSION)
				{
					playerSettings.height = settingsNode["height"].AsFloat;
				}

				int appVersion = appNode["version"].GetInt(0);

				if (appVersion > 0 && appVersion <= JSON_VERSION)
				{
					trackingSettings.groundOrigin = (GroundOrigin)Enum.Parse(typeof(GroundOrigin), (string)appNode["groundOrigin"]);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public override void Fade(float duration, Color color)
		{
			var fade = mainCamera.gameObject.GetComponentOrAdd<Fade>();
			fade.fadeColor = color;
			fade.Execute(duration);
		}
	}

}
