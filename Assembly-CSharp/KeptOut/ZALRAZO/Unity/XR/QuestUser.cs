/*
 * Sets up the headset user for the Quest. After base start-up it copies a loaded manifest to a
 * local file if no such file exists yet. It then subscribes to replay state changes and picks the
 * controller model from the head-mounted device's name through the shared headset-name table.
 * Settings are stored as versioned JSON: writing refuses nodes newer than JSON_VERSION, and
 * reading accepts only versions 1 through JSON_VERSION.
 */
using UnityEngine;
using UnityEngine.XR;

using Unity;
using ZALRAZO.Utils.JSON;
using System;
using System.Collections;
using System.Collections.Generic;

using ZALRAZO.Utils.IO;

namespace ZALRAZO.Unity.XR
{
	public sealed class QuestUser : HeadsetUser
	{
		public override int userType => (int)XRUser.Quest;

		const int JSON_VERSION = 1;

		internal override IEnumerator StartInit()
		{
			yield return base.StartInit();
			var asyncLoad = new Serialization.JSONAsyncLoader(XREnvironment.APKManifestFile, 2);
			yield return asyncLoad.Load();
			
			// A null or empty result means nothing was loaded. An existing manifest file is never
			// overwritten, so only the first successful run writes it.
			if (String.IsNullOrEmpty (asyncLoad.resultData) == false) {
				bool bUpdate = true;
				if (System.IO.File.Exists(XREnvironment.manifestFile))
				{
					bUpdate = false;
				}
				if (bUpdate) {
					if (System.IO.Directory.Exists (XREnvironment.manifestPath) == false)
					{
						// A failed directory creation is only logged. The write below still runs
						// and logs its own exception if it fails.
						try{
							System.IO.Directory.CreateDirectory(XREnvironment.manifestPath);
						}catch(Exception e)
						{
							Debug.LogException(e);
						}
					}
					try{
						System.IO.File.WriteAllText (XREnvironment.manifestFile, asyncLoad.resultData);
					}catch(Exception e)
					{
						Debug.LogException(e);
					}

				}
			}
			// Subscribe to events
			ReplayManager.instance.OnStateChange += this.ReplayStateChange;

			var hmdDevices = new List<InputDevice>();
			InputDevices.GetDevicesWithCharacteristics(InputDeviceCharacteristics.HeadMounted, hmdDevices);

			foreach (InputDevice device in hmdDevices)
			{
				// Each head-mounted device sets both hands, so with several devices the last one
				// wins. A name with no table entry falls back to Quest2. A type string that does
				// not parse as ControllerType leaves the previous value.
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

		/// <summary>
		/// The null check keeps teardown from throwing when no ReplayManager instance exists.
		/// </summary>
		public override void OnDestroy()
		{
			//synchronized function, main thread
			if (ReplayManager.instance != null)
				ReplayManager.instance.OnStateChange -= ReplayStateChange;
            
            base.OnDestroy();
        }

		protected override void DoUpdate()
		{
            base.DoUpdate();

			if (input.left.buttonDown.Contains(ButtonID.LTSTART))
			{
				Debug.Log("Start button pressed !!!");
			}
		}

		private void ReplayStateChange(ReplayManager.State state)
		{

		}

		/// <summary>
		/// The license check always passes for this user type.
		/// </summary>
		protected override bool CheckLicenseSystem() => true;

		protected override string defaultFilename => "user_quest_settings";

		public override void WriteSettings(JSONNode settingsNode, JSONNode appNode)
		{
			try
			{
				// Example: a settings version of 2 against JSON_VERSION 1 throws before anything
				// is assigned, and the exception is only logged. An app node at version 2 throws
				// after the height has already been written.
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
				// Version 0 and versions above JSON_VERSION skip the block, so the current height
				// stays as it is.
				int settingsVersion = settingsNode["version"].GetInt(0);

				if (settingsVersion > 0 && settingsVersion <= JSON_VERSION)
				{
					playerSettings.height = settingsNode["height"].AsFloat;
				}

				int appVersion = appNode["version"].GetInt(0);

				if (appVersion > 0 && appVersion <= JSON_VERSION)
				{
					// Enum.Parse throws on an unknown name. The catch below logs it, and the
					// height already applied is kept.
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
			// The Fade component is added to the camera on first use and reused on later calls.
			var fade = mainCamera.gameObject.GetComponentOrAdd<Fade>();
			fade.fadeColor = color;
			fade.Execute(duration);
		}

	}
}
