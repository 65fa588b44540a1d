/*
 * Drives the moving parts of a hand controller model from the user's input on each recording
 * update. Face buttons, the shoulder button and the grip snap between rest and pressed local
 * positions. The trigger pitches with its axis and the stick tilts with both axes. Init must run
 * first: it stores the XR device, takes the input source from the active user's device on the
 * configured side, and records the rest positions. After that, ReplayUpdateRecording checks the
 * device and moves buttons, then trigger, then stick, while GetButton lets other code find the
 * transform behind a logical button.
 */
using UnityEngine;
using UnityEngine.XR;
using ZALRAZO.Unity.Validator;

namespace ZALRAZO.Unity.XR
{
    public class CosmosController : ReplayableBase, IControllerModel
    {
        [SerializeField]
        private Side _side;

        /// <summary>
        /// Set by Init; until then it holds the default value, which reports not valid, so
        /// AnimateController leaves the model untouched.
        /// </summary>
        private InputDevice _inputDevice;

        [SerializeField]
        private bool _active = true;

        // Buttons
        private IControllerInput _input;

        [SerializeField]
        [Required]
        private Transform _aButton;

        /// <summary>
        /// Rest positions are captured in Init from the transforms' local positions, and each
        /// button returns to its rest position whenever its input is not pressed.
        /// </summary>
        private Vector3 _aUp;
        /// <summary>
        /// Pressed local positions are chosen by side: the left hand uses _r1LeftDown,
        /// _gripLeftDown, _xDown and _yDown, and the right hand uses _r1RightDown, _gripRightDown,
        /// _aDown and _bDown.
        /// </summary>
        private Vector3 _r1LeftDown = new Vector3(-0.00855f, -0.0244f, -0.03083f);
        private Vector3 _r1RightDown = new Vector3(0.007695488f, -0.0244f, -0.03083f);
        private Vector3 _gripLeftDown = new Vector3(0.0011f, -0.01586373f, 0.003f);
        private Vector3 _gripRightDown = new Vector3(-0.0022f, -0.01586373f, 0.003f);
        private Vector3 _xDown = new Vector3(-0.01221f, 0f, -0.01372f);
        private Vector3 _aDown = new Vector3(0.01153f, -0.00011f, -0.01365f);
        private Vector3 _bDown = new Vector3(0.01567f, -0.00585f, -0.02424f);
        private Vector3 _yDown = new Vector3(-0.01636f, -0.00587f, -0.02422f);

        [SerializeField]
        [Required]
        private Transform _bButton;

        private Vector3 _bUp;

        [SerializeField]
        [Required]
        private Transform _cButton;

        private Vector3 _cUp;

        [SerializeField]
        [Required]
        private Transform _gripCosmos;

        private Vector3 _gripCosmosUp;

        [SerializeField]
        [Required]
        private Transform _r1;

        private Vector3 _r1Up;

        [SerializeField]
        [Required]
        private Transform _r2;

        [SerializeField]
        [Required]
        private Transform _joystick;

        public override ReplayManager.OrderingLevel orderingLevel
        {
            get { return ReplayManager.OrderingLevel.Unordered1; }
        }

        public override string asyncInitFamily
        {
            get { return "001_XR_CORE"; }
        }

        public UserBase.ControllerType controllerType
        {
            get { return UserBase.ControllerType.Cosmos; }
        }

        public void Init(InputDevice inputDevice)
        {
            _inputDevice = inputDevice;
            // Button and axis states come from the active user's device for _side; the InputDevice
            // passed in only gates animation through isValid.
            _input = NotifyManager.instance.activeUser.GetDevice(_side).input;
            _aUp = _aButton.localPosition;
            _bUp = _bButton.localPosition;
            _cUp = _cButton.localPosition;
            _r1Up = _r1.localPosition;
            _gripCosmosUp = _gripCosmos.localPosition;
        }

        /// <summary>
        /// Release, ArrowUp and ArrowRight share _aButton; ArrowDown and ArrowLeft share _bButton;
        /// both menu IDs map to _r1 and Action to the trigger _r2. Any other ID returns null.
        /// </summary>
        public Transform GetButton(ButtonID buttonID)
        {
            Transform button = null;
            switch (buttonID)
            {
                case ButtonID.Action:
                    button = _r2;
                    break;

                case ButtonID.Release:
                    button = _aButton;
                    break;

                case ButtonID.MenuRight:
                case ButtonID.MenuLeft:
                    button = _r1;
                    break;

                case ButtonID.ArrowUp:
                case ButtonID.ArrowRight:
                    button = _aButton;
                    break;

                case ButtonID.ArrowDown:
                case ButtonID.ArrowLeft:
                    button = _bButton;
                    break;
            }

            return button;
        }

        public void HighlightPadButtons(ButtonID button)
        {
        }

        private void AnimateController()
        {
            if (_inputDevice.isValid)
            {
                MoveButtons();
                MoveTriggers();
                MoveJoystick();
            }
        }

        private void MoveButtons()
        {

            // Analyzing main buttons
            if (_input.buttonPressed.Contains(ButtonID.Release))
            {
                _aButton.localPosition = _side == Side.Left ? _xDown : _aDown;
            }
            else
            {
                _aButton.localPosition = _aUp;
            }

            // On the left hand the second face button answers to ArrowLeft, and on the right hand
            // to ArrowDown.
            if (_input.buttonPressed.Contains((_side == Side.Left) ? ButtonID.ArrowLeft : ButtonID.ArrowDown))
            {
                _bButton.localPosition = _side == Side.Left ? _yDown : _bDown;
            }
            else
            {
                _bButton.localPosition = _bUp;
            }

            // Analyzing R1 button
            if (_input.buttonPressed.Contains((_side == Side.Left) ? ButtonID.MenuLeft : ButtonID.MenuRight))
            {
                _r1.localPosition = _side == Side.Left ? _r1LeftDown : _r1RightDown;
            }
            else
            {
                _r1.localPosition = _r1Up;
            }

            // Analyzing Grip
            if (Mathf.Approximately(_input.axisGrip, 1.0f))
            {
                _gripCosmos.localPosition = _side == Side.Left ? _gripLeftDown : _gripRightDown;
            }
            else
            {
                _gripCosmos.localPosition = _gripCosmosUp;
            }
        }

        private void MoveTriggers()
        {
            var r2Val = _input.axisTrigger;
            // For example, trigger 0 gives angles (270, 0, 0) and trigger 1 gives (280, 180, 180);
            // any value not close to zero turns Y and Z by 180.
            var triggerStep = Mathf.Approximately(r2Val, 0.0f) ? 0.0f : 180.0f;
            _r2.localEulerAngles = new Vector3((270.0f + 10.0f * r2Val), triggerStep, triggerStep);
        }

        private void MoveJoystick()
        {
            // For example, horizontal 1 gives Z = 20 degrees and vertical 0.5 gives X = -10
            // degrees; the vertical axis tilts the stick in the negative X direction.
            var valueX = _input.axisHorizontal * 20.0f;
            var valueY = _input.axisVertical * 20.0f;

            _joystick.localEulerAngles = new Vector3(-valueY, 0.0f, valueX);
        }

        public override void ReplayUpdateRecording()
        {
            // While _active is false the model keeps whatever pose it last had.
            if (_active)
            {
                AnimateController();
            }
        }
    }
}
