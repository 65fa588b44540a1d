using ZALRAZO.Unity.Validator;
using UnityEngine;
using UnityEngine.XR;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// This implementation of <see cref="IControllerModel"/> specifies the movements of each parts of
    /// the Quest 2 physical controller, according to the user event.
    /// </summary>
    public class OculusQuest2Controller : ReplayableBase, IControllerModel
    {
        #region FIELDS

        [SerializeField]
        private bool _active = true;

        // Specifies which controller this is (left or right)
        [SerializeField]
        private Side _side;

        // Button A and B - The movement on Z is far away
        [SerializeField, Required]
        private Transform _buttonA = null;
        /// <summary>
        /// Each pressed value is the full local position of the key on a right-hand model, with Y
        /// lowered; the released pose is rebuilt from the same X and Z with a higher Y, so X and Z
        /// must match the model.
        /// </summary>
        private readonly Vector3 _buttonAPressedValue = new Vector3(-0.00522335f, -0.0018f, -0.0130829f);
        [SerializeField, Required]
        private Transform _buttonB = null;
        private readonly Vector3 _buttonBPressedValue = new Vector3(-0.0126844f, -0.0012f, 0.000535727f);
        /// <summary>
        /// The X and Y values mirror A and B: same Y and Z, X with the sign flipped (for example
        /// -0.00522335 becomes 0.005223348), because the left model is the mirror of the right one.
        /// </summary>
        private readonly Vector3 _buttonXPressedValue = new Vector3(0.005223348f, -0.0018f, -0.0130829f);
        private readonly Vector3 _buttonYPressedValue = new Vector3(0.01268435f, -0.0012f, 0.0005357267f);
        // Home/Meta button
        [SerializeField, Required]
        private Transform _buttonHOME = null;
        private Vector3 _buttonHOME_ReleasedValue;
        private Vector3 _buttonHOME_PressedValue;
        // Joystick - It moves in a shell shape
        [SerializeField, Required]
        private Transform _buttonJoystick = null;
        // Second grip button - It moves a lot on the X axis
        [SerializeField, Required]
        private Transform _buttonTriggerBis = null;
        // Main index/hand trigger - Moves like a lever
        [SerializeField, Required]
        private Transform _buttonTriggerMain = null;

        // The attached InputDevice
        private InputDevice _inputDevice;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Same ordering level and init family as the other controller models, so all of them start
        /// together with XRController.
        /// </summary>
        public override ReplayManager.OrderingLevel orderingLevel => ReplayManager.OrderingLevel.Unordered1;
        public override string asyncInitFamily => "001_XR_CORE";
        public UserBase.ControllerType controllerType => UserBase.ControllerType.Quest2;
        public Side side => _side;

        #endregion

        #region METHODS

        /// <summary>
        /// Called by XRController once a controller on this side connects; until then the device is
        /// invalid and nothing animates.
        /// </summary>
        public void Init(InputDevice inputDevice)
            {
            _inputDevice = inputDevice;

            // The released pose is read from the model, so Init must run before the first press,
            // or the home key snaps to a zeroed position on release.
            _buttonHOME_ReleasedValue = _buttonHOME.localPosition;
            // Only Y changes when pressed, to a fixed -0.0068; X and Z keep whatever the model was
            // authored with.
            _buttonHOME_PressedValue = new Vector3(_buttonHOME_ReleasedValue.x, -0.0068f, _buttonHOME_ReleasedValue.z);
            }

        /// <summary>
        /// Returns null for every ButtonID that this model has no part for, so callers must check
        /// for null.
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
                    // The second-pair IDs map to the same A and B keys, since one model serves
                    // both hands.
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
        /// This method updates the movement of the parts of the Quest 2 controller model, according
        /// to the user event (buttons pressed, triggers pushed, etc.)
        /// </summary>
        private void AnimateController()
            {
            // An unassigned or disconnected device skips all movement, so the parts keep their
            // last pose.
            if (_inputDevice.isValid)
                {
                // Update the parts
                MoveButtons();
                // TryGetFeatureValue leaves the value at zero when a feature is missing, so absent
                // inputs render as released.
                MoveTriggers();
                // After Normalize any non-zero input has length 1, so the stick always shows full
                // 22 degree tilt in its direction; a centred stick stays zero.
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
                // The same transform stands for X on the left hand and A on the right, so only the
                // target position depends on the side.
                if (_side == Side.Left)
                    {
                    _buttonA.localPosition = _buttonXPressedValue;
                    }
                else
                    {
                    _buttonA.localPosition = _buttonAPressedValue;
                    }
                }
            else
                {
                // Restore original position
                if (_side == Side.Left)
                    {
                    // The released Y differs slightly between sides and keys (0.00064359 here,
                    // 0.00123654 for the right B key); each value matches its own model.
                    _buttonA.localPosition = new Vector3(_buttonXPressedValue.x, 0.00064359f, _buttonXPressedValue.z);
                    }
                else
                    {
                    _buttonA.localPosition = new Vector3(_buttonAPressedValue.x, 0.0006435901f, _buttonAPressedValue.z);
                    }
                }

            // =========== Button B ===========

            // Get the B button state
            _inputDevice.TryGetFeatureValue(CommonUsages.secondaryButton, out var bButton);

            // Move down if pressed
            if (bButton)
                {
                if (_side == Side.Left)
                    {
                    _buttonB.localPosition = _buttonYPressedValue;
                    }
                else
                    {
                    _buttonB.localPosition = _buttonBPressedValue;
                    }
                }
            else
                {
                // Restore original position
                if (_side == Side.Left)
                    {
                    _buttonB.localPosition = new Vector3(_buttonYPressedValue.x, 0.0006435901f, _buttonYPressedValue.z);
                    }
                else
                    {
                    _buttonB.localPosition = new Vector3(_buttonBPressedValue.x, 0.00123654f, _buttonBPressedValue.z);
                    }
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
            _buttonTriggerMain.localEulerAngles = new Vector3(triggerAxis * 17, 0, 0);

            // Get the second grip button strength
            _inputDevice.TryGetFeatureValue(CommonUsages.grip, out var gripAxis);

            // Apply strength
            if (_side == Side.Left)
                {
                // The grip slides outward along X by up to 0.004 at full grip (axis 1): the left
                // one to -0.008948655, the right one to 0.00894865.
                _buttonTriggerBis.localPosition = new Vector3(-0.004948655f - gripAxis * 0.004f, -0.03573763f, -0.01338713f);
                }
            else
                {
                _buttonTriggerBis.localPosition = new Vector3(0.00494865f + gripAxis * 0.004f, -0.0357376f, -0.0133871f);
                }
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
            var xMovement = joystickMovement.y * 22f;
            // X input tilts around Z and Y input around X; the X sign is flipped so the stick
            // leans toward the push.
            var zMovement = -joystickMovement.x * 22f;

            // Apply the joystick movements (the joystick also move when up or down)
            _buttonJoystick.localEulerAngles = new Vector3(xMovement, 0, zMovement);
            }

        /// <summary>
        /// Runs each recording update; clearing _active freezes the model in its current pose.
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
