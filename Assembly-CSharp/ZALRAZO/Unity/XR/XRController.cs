using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// This component regulates the controller of the current attached HMD.
    /// There is no implementation differences between the Quest and the Quest 2.
    /// For OpenXR enabled headsets, there is a list of pre-implemented *Controller,
    /// all deriving from <see cref="IControllerModel"/> and attached to the same GameObject.
    /// </summary>
    public class XRController : MonoBehaviour, IAsyncInitable
    {
        #region FIELDS

        /// <summary>
        /// Must be Left or Right; any other value leaves the side flags empty, and every controller
        /// would then match.
        /// </summary>
        [SerializeField]
        private Side _side;

        // The array of available controller models
        private IControllerModel[] _controllers;
        // The side this controller is
        private InputDeviceCharacteristics _sideCharacteristic;
        // This controller's InputDevice
        private InputDevice _xrInputDevice;

        // Has this behaviour been initiated?
        private bool _initDone;

        // The active controller model type. It will be used elsewhere
        internal UserBase.ControllerType activeControllerType = UserBase.ControllerType.HTCVive;

        #endregion

        #region PROPERTIES

        public Side side => _side;
        public IControllerModel activeModel { get; set; }
        public string asyncInitFamily => "001_XR_CORE";
        public bool asyncInitDone { get; private set; }
        public event AsyncInitDoneEvent OnAsyncInitDone;

        #endregion

        #region METHODS

        public void Awake()
            {
            // Registered so AsyncInit runs in the shared init family with the controller models.
            AsyncInitializerManager.Register(this, 1, null);
            }

        public void OnDestroy()
            {
            AsyncInitializerManager.Unregister(this);
            InputDevices.deviceConnected -= InputDevices_deviceConnected;
            }

        public IEnumerator AsyncInit()
            {
            // Waits one frame so devices and child models are ready before scanning.
            yield return null;
            Init();
            asyncInitDone = true;
            }

        /// <summary>
        /// This method initialize the controller by setting up the list of supported controller models
        /// and the side that is controller by this behaviour. This will then looks into connected InputDevice
        /// to find the first device that matches this side.
        /// </summary>
        private void Init()
            {
            // Guards repeat calls, because SetControllerActive and GetController also call Init.
            if (!_initDone)
                {
                _initDone = true;

                // Fetch the available controller models that are a child of this GameObject
                _controllers = GetComponentsInChildren<IControllerModel>();

                // Determine which side this is :
                switch (_side)
                    {
                    case Side.Left:
                        {
                        _sideCharacteristic = InputDeviceCharacteristics.Left;
                        break;
                        }
                    case Side.Right:
                        {
                        _sideCharacteristic = InputDeviceCharacteristics.Right;
                        break;
                        }
                    }

                // Create a list to hold the devices
                List<InputDevice> devices = new List<InputDevice>();

                // Use the InputDevices manager to list any head-mounted devices the SDK can see, and update the list
                InputDevices.GetDevicesWithCharacteristics(InputDeviceCharacteristics.HeadMounted, devices);
                // Test if any is the HMD
                foreach (var device in devices)
                    InputDevices_deviceConnected(device);

                // Do the same for controllers
                devices = new List<InputDevice>();
                InputDevices.GetDevicesWithCharacteristics(InputDeviceCharacteristics.Controller, devices);
                // Test if any is a controller that matches this side
                foreach (var device in devices)
                    InputDevices_deviceConnected(device);

                // Subscribed after the initial scans so devices already present are not handled
                // twice.
                InputDevices.deviceConnected += InputDevices_deviceConnected;
                }
            }

        /// <summary>
        /// This method assigns the connected InputDevice if this behaviour can use it.
        /// If a headset was connected, the controller model is selected according to it.
        /// </summary>
        /// <param name="device">Either an HMD or the controller using this side</param>
        private void InputDevices_deviceConnected(InputDevice device)
            {
            // If a controller was connected
            if (device.characteristics.HasFlag(InputDeviceCharacteristics.Controller))
                {
                // If this device is not assigned...
                if (!_xrInputDevice.isValid)
                    {
                    // ... check if this particular device can be used with this behaviour
                    if (device.characteristics.HasFlag(_sideCharacteristic))
                        {
                        // Assign it
                        _xrInputDevice = device;

                        // Init the controller with this device for each controller models
                        for (int i = 0; i < _controllers.Length; i++)
                            {
                            _controllers[i].Init(NotifyManager.instance.activeUser.input.Get(_side));
                            }
                        }

                    // Runs even when the device is for the other side, which hides all models
                    // until a matching one arrives.
                    SetupController();
                    }
                }
            // If an headset was connected (always the case)
            else if (device.characteristics.HasFlag(InputDeviceCharacteristics.HeadMounted))
                {
                // Select the controller model according to the connected headset
                string controllerType = string.Empty; // HeadsetUser.GetHeadsetTypeFromHeadsetName(...): its name table is in the left-out HeadsetUser (README)

                // An unknown headset name falls back to HTCVive; a name that fails to parse leaves
                // the type at TryParse's default.
                if (!string.IsNullOrEmpty(controllerType))
                    Enum.TryParse(controllerType, out activeControllerType);
                else
                    activeControllerType = UserBase.ControllerType.HTCVive;

                SetupController();
                }
            }

        /// <summary>
        /// Internal helper function that summarize the conditions for a controller to be displayed.
        /// The HMD must be detected, the controller must be linked to this script (=can be used as
        /// its left or right controller), and the controller model must match the headset
        /// </summary>
        internal void SetupController()
            {
            // Checked again here because SetupController is also run after a headset connects,
            // when no controller may be assigned yet.
            bool sideValid = _xrInputDevice.isValid && _xrInputDevice.characteristics.HasFlag(_sideCharacteristic);

            for (int i = 0; i < _controllers.Length; i++)
                {
                // At most one model per type is shown, and only once a controller for this side is
                // held.
                SetControllerActive(_controllers[i], activeControllerType == _controllers[i].controllerType && sideValid);
                }
            }

        /// <summary>
        /// This method enable the visual for this controller and disable all the others.
        /// </summary>
        /// <param name="controllerModel">The <see cref="IControllerModel"/> to call</param>
        /// <param name="state">The state to set</param>
        private void SetControllerActive(IControllerModel controllerModel, bool state)
            {
            // Makes sure the model list exists even if called before AsyncInit.
            Init();

            if (!controllerModel.IsDestroyed() && !controllerModel.gameObject.IsComponentDestroyed())
                {
                controllerModel.gameObject.SetActive(state);

                // activeModel is only set, never cleared, so it keeps the last shown model after
                // all are hidden.
                if (state) activeModel = controllerModel;
                }
            }

        /// <summary>
        /// This method fetches and returns the Controller Model corresponding to the one given as a parameter
        /// </summary>
        /// <param name="controllerType">The <see cref="UserBase.ControllerType"/> to search</param>
        /// <returns>The corresponding <see cref="IControllerModel"/></returns>
        public IControllerModel GetController(UserBase.ControllerType controllerType)
            {
            // Returns null when no child model has this type.
            IControllerModel result = null;

            Init();

            // Fetch the model corresponding to the search
            for (int i = 0; i < _controllers.Length; i++)
                {
                if (_controllers[i].controllerType == controllerType)
                    {
                    result = _controllers[i];
                    break;
                    }
                }

            return result;
            }

        #endregion
        }
}
