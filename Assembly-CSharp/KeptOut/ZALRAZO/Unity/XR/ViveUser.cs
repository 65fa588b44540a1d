/*
 * Sets up a headset user for one headset family. After the base initialization it adapts each
 * hand's pointing transform to the connected controller type, reacts to replay state changes and
 * reports controller battery levels. StartInit handles devices already present and then subscribes
 * to new connections, and OnDestroy removes both subscriptions. Fading goes through a Fade
 * component on the main camera.
 */
using ZALRAZO.Unity.ObjectManagement;
using ZALRAZO.Utils.JSON;
using ZALRAZO.XR.Eyetracking;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace ZALRAZO.Unity.XR
{
    public sealed class ViveUser : HeadsetUser
    {
        public override int userType { get { return (int)XRUser.Vive; } }

        internal override IEnumerator StartInit()
        {
            // Runs the base initialization coroutine to completion first.
            yield return base.StartInit();
            
            ReplayManager.instance.OnStateChange += ReplayStateChange;

            // Tracked devices present now are handled directly, and later connections arrive
            // through the event subscribed below.
            List<InputDevice> devices = new List<InputDevice>();
            InputDevices.GetDevicesWithCharacteristics(InputDeviceCharacteristics.TrackedDevice, devices);

            if(devices.Count > 0)
            {
                foreach(InputDevice inputDevice in devices)
                {
                    InputDevices_deviceConnected(inputDevice);
                }
            }

            InputDevices.deviceConnected += InputDevices_deviceConnected;
        }

        private void InputDevices_deviceConnected(InputDevice device)
        {
            if ((device.characteristics).HasFlag(InputDeviceCharacteristics.TrackedDevice))
            {
                // The controller type name comes from the headset name; an empty result leaves the
                // controllers unchanged.
                var type = GetHeadsetTypeFromHeadsetName((XRUser)userType, device.name);
                Debug.Log(type);

                if (!string.IsNullOrEmpty(type))
                {
                    ControllerType setControllerType;
                    // If the name does not parse, TryParse sets the type to the enum's default
                    // value, which both hands still receive.
                    Enum.TryParse(type, out setControllerType);

                    left.controllerType = setControllerType;
                    right.controllerType = setControllerType;

                    // Each case tilts and offsets the first direction transform of both hands the
                    // same way; any type without its own case gets the last case's settings.
                    switch (setControllerType)
                    {
                        case ControllerType.Cosmos:
                            _leftDirection[0].localEulerAngles = new Vector3(30, 0, 0);
                            _leftDirection[0].localPosition = new Vector3(0, -0.0239f, 0.0447f);
                            _rightDirection[0].localEulerAngles = new Vector3(30, 0, 0);
                            _rightDirection[0].localPosition = new Vector3(0, -0.0239f, 0.0447f);
                            break;
                        case ControllerType.Focus3:
                            _leftDirection[0].localEulerAngles = new Vector3(25, 0, 0);
                            _leftDirection[0].localPosition = new Vector3(0, 0, 0.0484f);
                            _rightDirection[0].localEulerAngles = new Vector3(25, 0, 0);
                            _rightDirection[0].localPosition = new Vector3(0, 0, 0.0484f);
                            break;
                        case ControllerType.PicoNeo3:
                            _leftDirection[0].localEulerAngles = new Vector3(6, 0, 0);
                            _leftDirection[0].localPosition = new Vector3(0f, 0f, 0.0484f);
                            _rightDirection[0].localEulerAngles = new Vector3(6, 0, 0);
                            _rightDirection[0].localPosition = new Vector3(0f, 0f, 0.0484f);
                            break;
                        case ControllerType.Pico4:
                        default:
                            _leftDirection[0].localEulerAngles = new Vector3(6, 0, 0);
                            _leftDirection[0].localPosition = new Vector3(0f, 0f, 0.0484f);
                            _rightDirection[0].localEulerAngles = new Vector3(6, 0, 0);
                            _rightDirection[0].localPosition = new Vector3(0f, 0f, 0.0484f);
                            break;
                    }
                }
            }
        }

        public override void OnDestroy()
        {
            // Unsubscribes from replay changes only if ReplayManager reports an instance, and
            // removes the device handler before the base teardown.
            if (ReplayManager.isInstantiated)
                ReplayManager.instance.OnStateChange -= ReplayStateChange;

            InputDevices.deviceConnected -= InputDevices_deviceConnected;

            base.OnDestroy();
        }

        void ReplayStateChange(ReplayManager.State state)
        {
            // During replay, the tracking components on the camera and both controllers, found by
            // type name, are disabled; nothing here re-enables them on other states.
            if (state == ReplayManager.State.Replaying)
            {
                (camera.GetComponent("SteamVR_TrackedObject") as MonoBehaviour).enabled = false;
                (left.trackedController.GetComponent("SteamVR_TrackedObject") as MonoBehaviour).enabled = false;
                (right.trackedController.GetComponent("SteamVR_TrackedObject") as MonoBehaviour).enabled = false;
            }
        }

        /// <summary>
        /// The license check always passes for this user type.
        /// </summary>
        protected override bool CheckLicenseSystem()
        {
            return true;
        }

        protected override string defaultFilename { get { return "user_vive_settings"; } }
        public override void WriteSettings(JSONNode settingsNode, JSONNode appNode)
        {
        }

        public override void ReadSettings(JSONNode settingsNode, JSONNode appNode)
        {
        }

        public override void Fade(float duration, Color color)
        {
            // Uses the Fade component that GetComponentOrAdd returns for the main camera, setting
            // its color before starting it for the given duration.
            Fade fade = mainCamera.gameObject.GetComponentOrAdd<Fade>();
            fade.fadeColor = color;
            fade.Execute(duration);
        }
        
        public float RefreshControllerBattery(Side side)
        {
            // Stays 0 for any side other than Left or Right.
            float batteryLevel = 0;

            switch (side)
            {
                case Side.Left:
                    InputDevices.GetDeviceAtXRNode(XRNode.LeftHand).TryGetFeatureValue(UnityEngine.XR.CommonUsages.batteryLevel, out batteryLevel);
                    break;
                case Side.Right:
                    InputDevices.GetDeviceAtXRNode(XRNode.RightHand).TryGetFeatureValue(UnityEngine.XR.CommonUsages.batteryLevel, out batteryLevel);
                    break;
            }

            return batteryLevel;
        }
    }
}
