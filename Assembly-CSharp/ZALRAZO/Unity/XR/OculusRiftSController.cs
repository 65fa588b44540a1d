/*
 * Poses an Oculus Rift S controller model from IControllerInput. Unlike the Quest models, it
 * writes absolute local values instead of offsets from recorded rest poses. As a result, A, B and
 * the grip sit at their parent's origin and the trigger at zero rotation when there is no input.
 * Init records a released and a pressed position for the home button. AnimateController then
 * updates the buttons, triggers and joystick from the current input.
 */
using UnityEngine;

using Validator = ZALRAZO.Core.Unity.Validator;



namespace ZALRAZO.Unity.XR {
    public class OculusRiftSController : ControllerModelBase {

        public override UserBase.ControllerType controllerType => UserBase.ControllerType.QuestAndRiftS;



        /* variables exposed to editor */

        #region Prefab components

        [SerializeField, Validator.Required] private Transform _buttonA;

        [SerializeField, Validator.Required] private Transform _buttonB;





        [SerializeField, Validator.Required] private Transform _buttonHOME;

        /// <summary>
        /// Pressed local position for both A and B; the released position is Vector3.zero.
        /// </summary>
        private Vector3 _buttonPressedValue = new(0.0f, -0.0015f, 0.0f);

        private Vector3 _buttonHOME_ReleasedValue;

        private Vector3 _buttonHOME_PressedValue;



        [SerializeField, Validator.Required] private Transform _buttonJoystick;



        [SerializeField, Validator.Required] private Transform _buttonTriggerBis;

        [SerializeField, Validator.Required] private Transform _buttonTriggerMain;

        #endregion Prefab components



        #region Inits

        public override void Init(IControllerInput controllerInput) {

            base.Init(controllerInput);



            _buttonHOME_ReleasedValue = _buttonHOME.localPosition;

            // The pressed home pose keeps the released x and z and sets y to a fixed -0.0068,
            // rather than an offset from the released y.
            _buttonHOME_PressedValue = new(_buttonHOME_ReleasedValue.x, -0.0068f, _buttonHOME_ReleasedValue.z);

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

            // A is driven by the RGrip button rather than a trackpad click.
            bool buttonAPress = _input.IsButtonPressed(ButtonID.RGrip);



            // The side test is the reverse of the Quest models: a left controller reads
            // Trackpad_RightClick for B, and any other side reads Trackpad_BottomClick.
            var rightClick = _input.side == Side.Left ? ButtonID.Trackpad_RightClick : ButtonID.Trackpad_BottomClick;

            bool buttonBPress = _input.IsButtonPressed(rightClick);



            _buttonA.localPosition = buttonAPress ? _buttonPressedValue : Vector3.zero;

            _buttonB.localPosition = buttonBPress ? _buttonPressedValue : Vector3.zero;

        }



        private void MoveTriggers() {

            // The trigger rolls negatively about z, so axisTrigger 1 gives -17 degrees. The grip
            // below moves down in y, so axisGrip 0.5 gives y = -0.002, with x and z fixed at 0.
            _buttonTriggerMain.localEulerAngles = new(0.0f, 0.0f, -(_input.axisTrigger * 17.0f));

            _buttonTriggerBis.localPosition = new(0.0f, -(_input.axisGrip * 0.004f), 0.0f);

        }



        private void MoveJoystick() {

            // Tilts 22 degrees per unit of input with no rest offset: axisVertical 0.5 gives 11
            // about x, and axisHorizontal 0.5 gives -11 about z.
            var x = _input.axisVertical * 22.0f;

            var z = -_input.axisHorizontal * 22.0f;

            _buttonJoystick.localEulerAngles = new(x, 0.0f, z);

        }

    }

}
