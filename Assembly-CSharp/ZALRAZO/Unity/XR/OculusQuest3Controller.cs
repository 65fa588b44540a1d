/*
 * Poses an Oculus Quest 3 controller model from IControllerInput in the same way as the Quest 2
 * model, with two differences. The trigger rotation is added to the authored rotation recorded in
 * Init rather than replacing it. The joystick also keeps a fixed extra pitch. Every button,
 * trigger and grip pose is measured from rest values captured in Init. GetButton maps ButtonIDs
 * onto the A, B, trigger, grip and joystick transforms and yields null for any other ID.
 */
using UnityEngine;

using Validator = ZALRAZO.Core.Unity.Validator;



namespace ZALRAZO.Unity.XR {
    public class OculusQuest3Controller : ControllerModelBase {

        public override UserBase.ControllerType controllerType => UserBase.ControllerType.Quest3;



        /* variables exposed to editor */

        #region Prefab components

        [SerializeField, Validator.Required] private Transform _buttonA;

        [SerializeField, Validator.Required] private Transform _buttonB;



        private Vector3 _defaultPrimaryButtonPosition;

        private Vector3 _defaultSecondaryButtonPosition;

        private Vector3 _defaultGripPosition;

        /// <summary>
        /// Authored trigger rotation, kept so MoveTriggers can add input on top of it instead of
        /// discarding its y and z.
        /// </summary>
        private Vector3 _defaultTriggerRotation;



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

            _defaultTriggerRotation = _buttonTriggerMain.localEulerAngles;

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

            // A is driven by RGrip; when pressed it drops 0.00175 below its rest y, keeping its
            // current x and z.
            if (_input.IsButtonPressed(ButtonID.RGrip)) {

                var pos = _buttonA.localPosition;

                var y = _defaultPrimaryButtonPosition.y - __BTN_PRESS_OFFSET;

                var z = pos.z;

                _buttonA.localPosition = new(pos.x, y, z);

            } else {

                _buttonA.localPosition = _defaultPrimaryButtonPosition;

            }



            // A right-hand controller reads Trackpad_RightClick for B; any other side reads
            // Trackpad_BottomClick.
            var rightClick = _input.side == Side.Right ? ButtonID.Trackpad_RightClick : ButtonID.Trackpad_BottomClick;

            if (_input.IsButtonPressed(rightClick)) {

                var pos = _buttonB.localPosition;

                var y = _defaultSecondaryButtonPosition.y - __BTN_PRESS_OFFSET;

                var z = pos.z;

                _buttonB.localPosition = new(pos.x, y, z);

            } else {

                _buttonB.localPosition = _defaultSecondaryButtonPosition;

            }

        }



        private void MoveTriggers() {

            // Only x changes: with a rest x of 5 and axisTrigger 1, the trigger reads 25 degrees,
            // while y and z keep their authored values.
            _buttonTriggerMain.localEulerAngles = new(_defaultTriggerRotation.x + _input.axisTrigger * 20.0f, _defaultTriggerRotation.y, _defaultTriggerRotation.z);



            // With axisGrip 1, the grip sits 0.00354 toward +x of rest, or toward -x when
            // _buttonMovementPositive is false.
            var mov = _buttonMovementPositive ? 1 : -1;

            _buttonTriggerBis.localPosition = new(_defaultGripPosition.x + _input.axisGrip * 0.00354f * mov, _defaultGripPosition.y, _defaultGripPosition.z);

        }



        private void MoveJoystick() {

            var x = _input.axisVertical * 22.0f;

            var z = -_input.axisHorizontal * 22.0f;

            // At rest (both axes 0) the stick keeps a pitch of 4.715406 degrees. axisVertical 1
            // raises it to 26.715406, and axisHorizontal 1 rolls it to -22 about z.
            _buttonJoystick.localEulerAngles = new(x + 4.715406f, 0.0f, z);

        }

    }

}
