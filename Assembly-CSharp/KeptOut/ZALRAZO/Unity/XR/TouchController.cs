using UnityEngine;
using UnityEngine.XR;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// This implementation of <see cref="IControllerModel"/> is used for the left and
    /// right Oculus Touch controller.
    /// </summary>
    public class TouchController : ReplayableBase, IControllerModel
    {
        #region FIELDS

        /// <summary>
        /// The Animator is never driven; this model reads inputs but moves nothing.
        /// </summary>
        [SerializeField] private bool _active = true;

        [SerializeField]
        private Animator m_animator;
        InputDevice _inputDevice;

        #endregion

        #region PROPERTIES

        public override ReplayManager.OrderingLevel orderingLevel => ReplayManager.OrderingLevel.Unordered1;
        public override string asyncInitFamily => "001_XR_CORE";
        /// <summary>
        /// Chosen when the headset type resolves to Rift.
        /// </summary>
        public UserBase.ControllerType controllerType => UserBase.ControllerType.Rift;

        #endregion

        #region METHODS

        public void Init(InputDevice inputDevice)
            {
            _inputDevice = inputDevice;
            }

        /// <summary>
        /// No parts are exposed, so every lookup yields null.
        /// </summary>
        public Transform GetButton(ButtonID buttonID)
            {
            // Not used anymore
            return null;
            }

        /// <summary>
        /// This method updates the movement of the parts of the controller model (if there's one), according
        /// to the user event (buttons pressed, triggers pushed, etc.)
        /// </summary>
        void AnimateController()
            {
            // Values are read and then discarded; nothing on screen changes.
            if (_inputDevice.isValid)
                {
                // Fetch the "buttons state" from the InputDevice
                _inputDevice.TryGetFeatureValue(CommonUsages.primaryButton, out var primaryButton);
                _inputDevice.TryGetFeatureValue(CommonUsages.secondaryButton, out var secondaryButton);
                _inputDevice.TryGetFeatureValue(CommonUsages.menuButton, out var menuButton);

                // Fetch the trigger strength
                _inputDevice.TryGetFeatureValue(CommonUsages.trigger, out var triggerAxis);

                // Fetch the grip strength
                _inputDevice.TryGetFeatureValue(CommonUsages.grip, out var gripAxis);

                // Fetch the joystick strength
                _inputDevice.TryGetFeatureValue(CommonUsages.primary2DAxis, out var joystickMovement);
                }
            }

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
