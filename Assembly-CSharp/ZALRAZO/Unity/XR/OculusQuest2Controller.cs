/*
 * Moves the parts of an Oculus Quest 2 controller model to mirror IControllerInput. Init records
 * the rest positions of the A and B buttons and of the grip. AnimateController then poses the
 * buttons, triggers and joystick from the current input. Each step writes its transform outright,
 * so the pose depends only on the latest input and the recorded rest values. GetButton maps
 * ButtonIDs to those transforms and returns null for IDs the model has no part for.
 */
using UnityEngine;

using Validator = ZALRAZO.Core.Unity.Validator;



namespace ZALRAZO.Unity.XR {
    public class OculusQuest2Controller : ControllerModelBase {

        public override UserBase.ControllerType controllerType => UserBase.ControllerType.Quest2;



        /* variables exposed to editor */

        #region Prefab components

        [SerializeField, Validator.Required] private Transform _buttonA;

        [SerializeField, Validator.Required] private Transform _buttonB;



        /// <summary>
        /// Rest poses captured in Init. The pressed and grip poses are computed from them, so they
        /// are only correct if read while the parts are at rest.
        /// </summary>
        private Vector3 _defaultPrimaryButtonPosition;

        private Vector3 _defaultSecondaryButtonPosition;

        private Vector3 _defaultGripPosition;



        /// <summary>
        /// How far, in local units, a pressed A or B button drops below its rest y.
        /// </summary>
        private const float __BTN_PRESS_OFFSET = 0.00175f;



        [SerializeField, Validator.Required] private Transform _buttonJoystick;



        [SerializeField, Validator.Required] private Transform _buttonTriggerBis;

        [SerializeField, Validator.Required] private Transform _buttonTriggerMain;

        [SerializeField] private bool _buttonMovementPositive = true;

        #endregion Prefab components



        #region Inits

        public override void Init(IControllerInput controllerInput) {

            base.Init(controllerInput);



            _defaultPrimaryButtonPosition = _buttonA.localPosition;

            _defaultSecondaryButtonPosition = _buttonB.localPosition;

            _defaultGripPosition = _buttonTriggerBis.localPosition;

        }

        #endregion Inits



        #region Getters

        /// <summary>
        /// Left and Top clicks both resolve to A, and Right and Bottom clicks both to B. Trigger,
        /// RGrip and Trackpad give the main trigger, the grip and the joystick.
        /// </summary>
        public override Transform GetButton(ButtonID buttonID) {

            Transform button = null;



            switch (buttonID) {

                case ButtonID.Pad:

                    break;

                case ButtonID.Menu:

                    break;

                case ButtonID.LGrip:

                    break;

                case ButtonID.Trigger:

                    button = _buttonTriggerMain;

                    break;

                case ButtonID.RGrip:

                    button = _buttonTriggerBis;

                    break;

                case ButtonID.Trackpad:

                    button = _buttonJoystick;

                    break;

                case ButtonID.None:

                    break;

                case ButtonID.Trackpad_LeftClick:

                    button = _buttonA;

                    break;

                case ButtonID.Trackpad_RightClick:

                    button = _buttonB;

                    break;

                case ButtonID.Trackpad_TopClick:

                    button = _buttonA;

                    break;

                case ButtonID.Trackpad_BottomClick:

                    button = _buttonB;

                    break;

                case ButtonID.Trackpad_LeftTouch:

                    break;

                case ButtonID.Trackpad_RightTouch:

                    break;

                case ButtonID.Trackpad_TopTouch:

                    break;

                case ButtonID.Trackpad_BottomTouch:

                    break;

                case ButtonID.PinchTrigger:

                    break;

                default:

                    break;

            }



            return button;

        }



        #endregion Getters



        protected override void AnimateController() {

            MoveButtons();

            MoveTriggers();

            MoveJoystick();

        }



        private void MoveButtons() {

            // A follows the RGrip button, not a trackpad click. When pressed, its y is rest y
            // minus 0.00175, while x and z stay where they are.
            if (_input.IsButtonPressed(ButtonID.RGrip)) {

                var pos = _buttonA.localPosition;

                var y = _defaultPrimaryButtonPosition.y - __BTN_PRESS_OFFSET;

                var z = pos.z;

                _buttonA.localPosition = new Vector3(pos.x, y, z);

            } else {

                _buttonA.localPosition = _defaultPrimaryButtonPosition;

            }



            // On the right-hand controller, B follows Trackpad_RightClick; on any other side, it
            // follows Trackpad_BottomClick.
            var rightClick = _input.side == Side.Right ? ButtonID.Trackpad_RightClick : ButtonID.Trackpad_BottomClick;

            if (_input.IsButtonPressed(rightClick)) {

                var pos = _buttonB.localPosition;

                var y = _defaultSecondaryButtonPosition.y - __BTN_PRESS_OFFSET;

                var z = pos.z;

                _buttonB.localPosition = new Vector3(pos.x, y, z);

            } else {

                _buttonB.localPosition = _defaultSecondaryButtonPosition;

            }

        }



        private void MoveTriggers() {

            // Replaces the whole rotation with a pitch only: axisTrigger 0.5 gives 10 degrees
            // about x, and any authored y or z rotation is dropped.
            _buttonTriggerMain.localEulerAngles = new Vector3(_input.axisTrigger * 20.0f, 0.0f, 0.0f);



            // Sets the grip's slide direction. With axisGrip 1 the grip sits 0.00354 toward +x of
            // its rest position, or toward -x when _buttonMovementPositive is false.
            var mov = _buttonMovementPositive ? 1 : -1;

            _buttonTriggerBis.localPosition = new Vector3(_defaultGripPosition.x + _input.axisGrip * (0.00354f * mov), _defaultGripPosition.y, _defaultGripPosition.z);

        }



        private void MoveJoystick() {

            // Vertical input pitches about x and horizontal input, negated, rolls about z, at 22
            // degrees per unit; axisHorizontal 0.5 gives z = -11.
            var x = _input.axisVertical * 22.0f;

            var z = -_input.axisHorizontal * 22.0f;

            _buttonJoystick.localEulerAngles = new Vector3(x, 0.0f, z);

        }

    }

}
