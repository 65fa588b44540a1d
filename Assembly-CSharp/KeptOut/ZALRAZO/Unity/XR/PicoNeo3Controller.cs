using ZALRAZO.Unity.Validator;
using UnityEngine;
using UnityEngine.XR;

// =============================================
// Pico Neo 3 controller charts - https://developer.pico-interactive.com/document/unityintegration/peripheral-features/
// =============================================

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// This implementation of <see cref="IControllerModel"/> specifies the movements of each parts of the Pico Neo 3 physical controller,
    /// according to the user event.
    /// </summary>
    public class PicoNeo3Controller : ReplayableBase, IControllerModel
    {
        #region FIELDS

        /// <summary>
        /// Disabling stops all updates; parts keep their last pose.
        /// </summary>
        [SerializeField] private bool _active = true;
        
        /// <summary>
        /// Absolute local Y for a pressed key, not a delta; X and Z keep their current values.
        /// </summary>
        private float _downButtonOffset = 0.02255f;

        // Specifies which controller this is (left or right)
        [SerializeField] private Side _side;
        InputDevice _inputDevice;

        // Button A and B
        [SerializeField, Required]
        private Transform _buttonPrimary = null;
        private Vector3 _primaryUp;
        [SerializeField, Required]
        private Transform _buttonSecondary = null;
        private Vector3 _secondaryUp;

        // Second grip button
        [SerializeField, Required]
        private Transform _grip = null;
        // Main index/hand trigger
        [SerializeField, Required]
        private Transform _trigger = null;
        // Joystick
        [SerializeField, Required]
        private Transform _joystick = null;

        IControllerInput _input;
        #endregion

        #region PROPERTIES

        public override ReplayManager.OrderingLevel orderingLevel => ReplayManager.OrderingLevel.Unordered1;
        public override string asyncInitFamily => "001_XR_CORE";
        public UserBase.ControllerType controllerType => UserBase.ControllerType.PicoNeo3;

        #endregion

        #region METHODS

        /// <summary>
        /// Captures the face keys' rest positions, so it must run before any movement, and needs an
        /// active user in NotifyManager.
        /// </summary>
        public void Init(InputDevice inputDevice)
            {
            _inputDevice = inputDevice;
            _input = _side == Side.Left ? NotifyManager.instance.activeUser.input.left : NotifyManager.instance.activeUser.input.right;
            _primaryUp = _buttonPrimary.localPosition;
            _secondaryUp = _buttonSecondary.localPosition;
            }

        public Transform GetButton(ButtonID buttonID)
            {
            Transform button = null;

            switch (buttonID)
                {
                    case ButtonID.Main:
                        {
                        button = _trigger;
                        break;
                        }
                    // Secondary maps to the second face key here, not the grip as on the other
                    // models.
                    case ButtonID.Secondary:
                        {
                        button = _buttonSecondary;
                        break;
                        }
                    case ButtonID.Joystick:
                        {
                        button = _joystick;
                        break;
                        }
                    case ButtonID.Primary:
                    case ButtonID.Primary2:
                        {
                        button = _buttonPrimary;
                        break;
                        }
                    case ButtonID.Secondary2:
                    case ButtonID.Secondary2_2:
                        {
                        button = _buttonSecondary;
                        break;
                        }
                    // Home has no part on this model, so it returns null like every unmapped ID.
                    default:
                    case ButtonID.None:
                    case ButtonID.System:
                    case ButtonID.Home:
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
        /// This method updates the movement of the parts of the controller, according to the user event (buttons pressed, triggers pushed, etc.)
        /// </summary>
        private void AnimateController()
            {
            if (_inputDevice.isValid)
                {
                // Update the parts
                MoveButtons();
                // Values come from _input; _inputDevice only gates whether anything moves.
                MoveTriggers();
                MoveJoystick();
                }
            }

        /// <summary>
        /// This method makes the buttons move if they were pressed.
        /// </summary>
        void MoveButtons()
            {
            // As on the Pico 4, ButtonID.Secondary drives the first key.
            bool aButton = _input.buttonPressed.Contains(ButtonID.Secondary);
            bool bButton = _input.buttonPressed.Contains(_side == Side.Left ? ButtonID.Secondary2 : ButtonID.Secondary2_2);

            // A / X
            if (aButton)
                _buttonPrimary.localPosition = new Vector3(_buttonPrimary.localPosition.x, _downButtonOffset, _buttonPrimary.localPosition.z);
            else
                _buttonPrimary.localPosition = _primaryUp;
            // B / Y
            if (bButton)
                _buttonSecondary.localPosition = new Vector3(_buttonSecondary.localPosition.x, _downButtonOffset, _buttonSecondary.localPosition.z);
            else
                _buttonSecondary.localPosition = _secondaryUp;
            }

        /// <summary>
        /// This method makes the triggers move if they were pressed.
        /// </summary>
        void MoveTriggers()
            {
            //Trigger position
            _trigger.localEulerAngles = new Vector3(360 - (19 * _input.axisTrigger), 0, 0);
            //Grip position
            _grip.localEulerAngles = new Vector3(_grip.localEulerAngles.x, (13.2f * _input.axisGrip), 0);
            }

        /// <summary>
        /// This method makes the joystick move when used.
        /// </summary>
        void MoveJoystick()  // joystick
            {
            //Joystick rotation
            float x = _input.axisHorizontal * 20;
            // Full stick gives 20 degrees; there is no normalizing, so diagonals reach 20 on both
            // axes.
            float z = _input.axisVertical * 20;
            _joystick.localEulerAngles = new Vector3(-z, 0, x);
            }

        /// <summary>
        /// Only animates while _active is set.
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
