using ZALRAZO.Unity.Validator;
using UnityEngine;
using UnityEngine.XR;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// This implementation of <see cref="IControllerModel"/> specifies the movements of each parts of the Oculus Rift S physical controllers,
    /// according to the user event.
    /// </summary>
    public class OculusRiftSController : ReplayableBase, IControllerModel
    {
        #region FIELDS

        [SerializeField] private bool _active = true;

        // Specifies which controller this is (left or right)
        [SerializeField]
        private Side _side;

        // Button A and B
        [SerializeField, Required]
        private Transform _buttonA = null;
        /// <summary>
        /// One offset serves both keys: pressed moves 1.5 mm down from a zero origin, so the key
        /// transforms must sit at local zero when released.
        /// </summary>
        private readonly Vector3 _buttonPressedValue = new Vector3(0, -0.0015f, 0);
        [SerializeField, Required]
        private Transform _buttonB = null;

        // Home/Meta button
        [SerializeField, Required]
        private Transform _buttonHOME = null;
        private Vector3 _buttonHOME_ReleasedValue;
        private Vector3 _buttonHOME_PressedValue;
        // Joystick
        [SerializeField, Required]
        private Transform _buttonJoystick = null;
        // Second grip button
        [SerializeField, Required]
        private Transform _buttonTriggerBis = null;
        // Main index/hand trigger
        [SerializeField, Required]
        private Transform _buttonTriggerMain = null;

        // The attached InputDevice
        private InputDevice _inputDevice;

        #endregion

        #region PROPERTIES

        public override ReplayManager.OrderingLevel orderingLevel => ReplayManager.OrderingLevel.Unordered1;
        public override string asyncInitFamily => "001_XR_CORE";
        /// <summary>
        /// This one model is chosen for both Quest and Rift S headsets.
        /// </summary>
        public UserBase.ControllerType controllerType => UserBase.ControllerType.QuestAndRiftS;
        public Side side => _side;

        #endregion

        #region METHODS

        /// <summary>
        /// Stores the device and captures the home key rest pose; must run before the first update
        /// that can release the home key.
        /// </summary>
        public void Init(InputDevice inputDevice)
            {
            _inputDevice = inputDevice;

            // Read from the model before any movement, so it is the authored rest position.
            _buttonHOME_ReleasedValue = _buttonHOME.localPosition;
            _buttonHOME_PressedValue = new Vector3(_buttonHOME_ReleasedValue.x, -0.0068f, _buttonHOME_ReleasedValue.z);
            }

        /// <summary>
        /// Returns null for any ButtonID that has no part on this model.
        /// </summary>
        public Transform GetButton(ButtonID buttonID)
            {
            Transform button = null;

            switch (buttonID)
                {
                    case ButtonID.Main:
                        {
                        button = _buttonTriggerMain;
                        break;
                        }
                    case ButtonID.Secondary:
                        {
                        button = _buttonTriggerBis;
                        break;
                        }
                    case ButtonID.Joystick:
                        {
                        button = _buttonJoystick;
                        break;
                        }
                    case ButtonID.Primary:
                        {
                        button = _buttonA;
                        break;
                        }
                    case ButtonID.Secondary2:
                        {
                        button = _buttonB;
                        break;
                        }
                    case ButtonID.Primary2:
                        {
                        button = _buttonA;
                        break;
                        }
                    case ButtonID.Secondary2_2:
                        {
                        button = _buttonB;
                        break;
                        }
                    case ButtonID.Home:
                        {
                        button = _buttonHOME;
                        break;
                        }
                    default:
                    case ButtonID.None:
                    case ButtonID.System:
                    case ButtonID.Up:
                    case ButtonID.Down:
                    case ButtonID.Left:
                    case ButtonID.Right:
                    case ButtonID.InnerTrigger:
                    case ButtonID.DPad:
                    case ButtonID.Bumper:
                    case ButtonID.Num0:
                    case ButtonID.Num1:
                    case ButtonID.Num2:
                    case ButtonID.Num3:
                    case ButtonID.Num4:
                    case ButtonID.Num5:
                        {
                        break;
                        }
                }

            return button;
            }

        /// <summary>
        /// This method updates the movement of the parts of the Rift S controller model, according to the user event
        /// (buttons pressed, triggers pushed, etc.)
        /// </summary>
        private void AnimateController()
            {
            // Without a valid device the parts keep their last pose.
            if (_inputDevice.isValid)
                {
                // Update the parts
                MoveButtons();
                // Missing features read as zero, which the model shows as released.
                MoveTriggers();
                MoveJoystick();
                }
            }

        /// <summary>
        /// This method makes the buttons move if they were pressed.
        /// </summary>
        private void MoveButtons()
            {
            // =========== Button A ===========

            // Get the A button state
            _inputDevice.TryGetFeatureValue(CommonUsages.primaryButton, out var aButton);

            // Move down if pressed
            if (aButton)
                {
                // Released puts the key back at Vector3.zero, which is only right while the key
                // transform is authored at the origin.
                _buttonA.localPosition = _buttonPressedValue;
                }
            else
                {
                // Restore original position
                _buttonA.localPosition = Vector3.zero;
                }

            // =========== Button B ===========

            // Get the B button state
            _inputDevice.TryGetFeatureValue(CommonUsages.secondaryButton, out var bButton);

            // Move down if pressed
            if (bButton)
                {
                _buttonB.localPosition = _buttonPressedValue;
                }
            else
                {
                // Restore original position
                _buttonB.localPosition = Vector3.zero;
                }

            // ========= Button Home ========

            // Get the buttonHome state
            _inputDevice.TryGetFeatureValue(CommonUsages.menuButton, out var homeButton);

            // Move down if pressed
            if (homeButton)
                {
                _buttonHOME.localPosition = _buttonHOME_PressedValue;
                }
            else
                {
                _buttonHOME.localPosition = _buttonHOME_ReleasedValue;
                }
            }

        /// <summary>
        /// This method makes the triggers move if they were pressed.
        /// </summary>
        private void MoveTriggers()
            {
            // Get the trigger strength
            _inputDevice.TryGetFeatureValue(CommonUsages.trigger, out var triggerAxis);

            // Apply the trigger's movements (it's more than just an arrow pressed at 45°)
            _buttonTriggerMain.localEulerAngles = new Vector3(0, 0, -(triggerAxis * 17));

            // Get the second grip button strength
            _inputDevice.TryGetFeatureValue(CommonUsages.grip, out var gripAxis);

            // Apply strength
            _buttonTriggerBis.localPosition = new Vector3(0, -(gripAxis * 0.004f), 0);
            }

        /// <summary>
        /// This method makes the joystick move when used.
        /// </summary>
        private void MoveJoystick()
            {
            // Get the joystick strength
            _inputDevice.TryGetFeatureValue(CommonUsages.primary2DAxis, out var joystickMovement);

            // Normalize the result (so there won't be a square movement)
            joystickMovement.Normalize();

            // Get the movement on each axis, scaled to the maximum tilt angle of the joystick
            var xMovement = joystickMovement.y * 22;
            // Normalizing makes any non-zero push show the full 22 degrees; the X sign is flipped
            // so the tilt follows the push.
            var zMovement = -joystickMovement.x * 22;

            // Apply the joystick movements (the joystick also move when up or down)
            _buttonJoystick.localEulerAngles = new Vector3(xMovement, 0, zMovement);
            }

        /// <summary>
        /// Animation happens only while _active is set.
        /// </summary>
        public override void ReplayUpdateRecording()
            {
            if (_active)
                {
                AnimateController();
                }
            }

        #endregion
        }
}
