/*
 * Each recording update animates the Pico 4 controller model from the input of its side.
 * ReplayUpdateRecording, when _active, calls AnimateController, which runs only while the
 * InputDevice given to Init is valid. Buttons are shown through Animator bools, while trigger,
 * grip and joystick are rotated away from the rest angles that Init stores. Init must run before
 * any update, because it sets _input, the Animator and those rest angles. GetButton maps ButtonID
 * values to the model's part transforms.
 */
using ZALRAZO.Unity.Validator;
using UnityEngine;
using UnityEngine.XR;

// =============================================
// Pico 4 controller charts - https://developer.pico-interactive.com/document/unityintegration/peripheral-features/
// =============================================

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// This implementation of <see cref="IControllerModel"/> specifies the movements of each parts of the Pico 4 physical controller,
    /// according to the user event.
    /// </summary>
    public class Pico4Controller : ReplayableBase, IControllerModel
    {
        #region FIELDS

        /// <summary>
        /// Gates all animation; when false, parts keep whatever pose they last had.
        /// </summary>
        [SerializeField] private bool _active = true;

        // Specifies which controller this is (left or right)
        [SerializeField]
        private Side _side;

        // Button A and B
        [SerializeField, Required]
        private Transform _buttonPrimary = null;
        [SerializeField, Required]
        private Transform _buttonSecondary = null;

        // Home/Meta button
        [SerializeField, Required]
        private Transform _buttonHOME = null;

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

        /// <summary>
        /// Per-side input taken from the active user in Init; it supplies the pressed-button set
        /// and the trigger, grip and stick axes read each update.
        /// </summary>
        IControllerInput _input;
        /// <summary>
        /// Looked up on this GameObject in Init; if absent, button presses are not shown, while
        /// trigger, grip and stick still move.
        /// </summary>
        Animator _controllerAnimator;
        /// <summary>
        /// Local euler angles read in Init, before any animation, so each update adds its offset to
        /// the rest pose instead of stacking on the previous frame.
        /// </summary>
        Vector3 originalGrip,originalTrigger,originalJoystick;
        
        /// <summary>
        /// Animator bool parameter names; they must match the parameters defined in the Animator
        /// controller used by this model.
        /// </summary>
        public const string primary = "IsPrimaryDown";
        public const string secondary = "IsSecondaryDown";
        public const string media = "IsMediaDown";
        public const string menu = "IsMenuDown";
        #endregion

        #region PROPERTIES

        public override ReplayManager.OrderingLevel orderingLevel => ReplayManager.OrderingLevel.Unordered1;
        public override string asyncInitFamily => "001_XR_CORE";
        /// <summary>
        /// XRController compares this value with the headset-derived type to decide whether this
        /// model is shown.
        /// </summary>
        public UserBase.ControllerType controllerType => UserBase.ControllerType.Pico4;

        #endregion

        #region METHODS

        /// <summary>
        /// Expects NotifyManager to have an active user; _side picks its left or right input.
        /// Called by XRController when a controller of the matching side connects.
        /// </summary>
        public void Init(InputDevice inputDevice)
            {
            _inputDevice = inputDevice;
            _input = _side == Side.Left ? NotifyManager.instance.activeUser.input.left : NotifyManager.instance.activeUser.input.right;
            _controllerAnimator = GetComponent<Animator>();
            originalGrip = _buttonTriggerBis.localEulerAngles;
            originalJoystick = _buttonJoystick.localEulerAngles;
            originalTrigger = _buttonTriggerMain.localEulerAngles;            
            }

        /// <summary>
        /// Primary and Primary2 both give _buttonPrimary, and Secondary2 and Secondary2_2 both give
        /// _buttonSecondary; the listed ids and any unlisted value return null.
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
                        button = _buttonPrimary;
                        break;
                        }
                    case ButtonID.Secondary2:
                        {
                        button = _buttonSecondary;
                        break;
                        }
                    case ButtonID.Primary2:
                        {
                        button = _buttonPrimary;
                        break;
                        }
                    case ButtonID.Secondary2_2:
                        {
                        button = _buttonSecondary;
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
        /// This method updates the movement of the parts of the Pico 4 controller model, according to the user event
        /// (buttons pressed, triggers pushed, etc.)
        /// </summary>
        private void AnimateController()
            {
            // With no valid device all three updates are skipped, so parts stay at their last
            // pose.
            if (_inputDevice.isValid)
                {
                // Update the parts
                MoveButtons();
                MoveTriggers();
                MoveJoystick();
                }
            }

        /// <summary>
        /// This method makes the buttons move if they were pressed.
        /// </summary>
        void MoveButtons()
            {
            // The primary part follows ButtonID.Secondary in the pressed set; the secondary part
            // follows Secondary2 on the left and Secondary2_2 on the right.
            bool aButton = _input.buttonPressed.Contains(ButtonID.Secondary);
            bool bButton = _input.buttonPressed.Contains(_side == Side.Left ? ButtonID.Secondary2 : ButtonID.Secondary2_2);

            // Buttons are animated only through the Animator, so nothing moves for them when it is
            // missing.
            if (_controllerAnimator != null)
                {
                _controllerAnimator.SetBool(primary, aButton);
                _controllerAnimator.SetBool(secondary, bButton);
                }
            }

        /// <summary>
        /// This method makes the triggers move if they were pressed.
        /// </summary>
        void MoveTriggers()
            {
            //Index Trigger Rotation        
            var triggerValue = _input.axisTrigger;                      // 0~1
            // Trigger 0 to 1 becomes 0 to -15 degrees about X; a half pull of 0.5 gives -7.5,
            // added to the rest angle.
            triggerValue *= -15;

            if (_buttonTriggerMain != null) 
                _buttonTriggerMain.localEulerAngles = new Vector3(triggerValue, 0, 0) + originalTrigger;

            //Grip Trigger Rotation
            float indexAngle = _input.axisGrip;                 // 0~1
            // Grip 0 to 1 becomes 0 to 12 degrees about Y; a full grip of 1 adds 12 to the rest Y
            // angle.
            indexAngle *= 12;

            if (_buttonTriggerBis != null) 
                _buttonTriggerBis.localEulerAngles = new Vector3(0, indexAngle, 0) + originalGrip;
            }

        /// <summary>
        /// This method makes the joystick move when used.
        /// </summary>
        void MoveJoystick()
            {
            // Get the joystick strength
            _inputDevice.TryGetFeatureValue(CommonUsages.primary2DAxis, out var joystickMovement);

            // Scale and clamp the result
            var xMovement = Mathf.Clamp(_input.axisHorizontal * 10, -10, 10);
            // Axes are scaled to degrees and clamped to ±10, so input beyond 1 cannot over-tilt;
            // horizontal 0.3 gives 3, while 1.5 gives 10 rather than 15.
            var zMovement = Mathf.Clamp(_input.axisVertical * 10, -10, 10);

            // Apply the joystick movements (the joystick also move when up or down)
            if (_buttonJoystick != null)
                {
                // Vertical input tilts about X with its sign inverted; horizontal tilts about Z,
                // with the sign flipped on the right side, so a horizontal value of 1 gives +10 on
                // the left and -10 on the right.
                if (_side == Side.Left)
                    _buttonJoystick.localEulerAngles = new Vector3(-zMovement, 0f, xMovement) + originalJoystick;
                else
                    _buttonJoystick.localEulerAngles = new Vector3(-zMovement, 0f, -xMovement) + originalJoystick;
                }
            }

        /// <summary>
        /// Entry point called by the replay system during recording; it does nothing unless _active
        /// is set.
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
