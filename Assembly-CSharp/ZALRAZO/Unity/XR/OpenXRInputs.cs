/*
 * Maps OpenXR controller input actions onto the two ControllerInput objects of UserInputsBase.
 * HandInputActions holds one hand's seven action references and that hand's callbacks.
 * OpenXRInputs builds those callbacks once per hand, installs them on performed and canceled, and
 * turns each event into button or axis updates on the matching controller. The thumbstick also
 * produces two virtual buttons, TELEPORT and FACTO, from the stick position. Changing the actions
 * asset unhooks everything, retargets both hands' references and hooks them again, and the
 * controller models are updated in the replay pre-update after input is read.
 */
using System;
using System.Collections;
using static ZALRAZO.Core.Unity.PlayMode;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.Types;
using ZALRAZO.Unity.XR;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZALRAZO.Unity.XR
{
    [Serializable]
    public class HandInputActions
    {
        [SerializeField] private InputActionReference _triggerPressAction;
        [SerializeField] private InputActionReference _triggerAction;
        [SerializeField] private InputActionReference _gripAction;
        [SerializeField] private InputActionReference _primaryButtonAction;
        [SerializeField] private InputActionReference _secondaryButtonAction;
        [SerializeField] private InputActionReference _thumbstickAction;
        [SerializeField] private InputActionReference _hapticAction;

        /// <summary>
        /// Tracks whether the callbacks are on the actions; the property setters pass it to
        /// SwapAction, so a replaced reference carries its callback over only while hooked.
        /// </summary>
        [NonSerialized] protected bool _actionsHooked;
        
        /// <summary>
        /// Built by OpenXRInputs.HookHand and kept here so the same instances can later be removed;
        /// haptic has no callback.
        /// </summary>
        internal Action<InputAction.CallbackContext> _onTriggerPressDelegate;
        internal Action<InputAction.CallbackContext> _onTriggerDelegate;
        internal Action<InputAction.CallbackContext> _onGripDelegate;
        internal Action<InputAction.CallbackContext> _onPrimaryButtonDelegate;
        internal Action<InputAction.CallbackContext> _onSecondaryButtonDelegate;
        internal Action<InputAction.CallbackContext> _onThumbstickDelegate;
        
        /// <summary>
        /// Setting a property goes through SwapAction, which detaches the callback from the old
        /// action when hooked, disables that action, and then subscribes and enables the new one as
        /// needed.
        /// </summary>
        public InputActionReference triggerPress {
            get => _triggerPressAction;
            set => UserInputsBase.SwapAction(ref _triggerPressAction, value, _actionsHooked, _onTriggerPressDelegate);
        }

        public InputActionReference trigger {
            get => _triggerAction;
            set => UserInputsBase.SwapAction(ref _triggerAction, value, _actionsHooked, _onTriggerDelegate);
        }

        public InputActionReference grip {
            get => _gripAction;
            set => UserInputsBase.SwapAction(ref _gripAction, value, _actionsHooked, _onGripDelegate);
        }
        public InputActionReference primaryButton {
            get => _primaryButtonAction;
            set => UserInputsBase.SwapAction(ref _primaryButtonAction, value, _actionsHooked, _onPrimaryButtonDelegate);
        }
        public InputActionReference secondaryButton {
            get => _secondaryButtonAction;
            set => UserInputsBase.SwapAction(ref _secondaryButtonAction, value, _actionsHooked, _onSecondaryButtonDelegate);
        }
        
        public InputActionReference thumbstick {
            get => _thumbstickAction;
            set => UserInputsBase.SwapAction(ref _thumbstickAction, value, _actionsHooked, _onThumbstickDelegate);
        }
        
        public InputActionReference haptic
        {
            get => _hapticAction;
            set => UserInputsBase.SwapAction(ref _hapticAction, value, _actionsHooked, null);
        }

        /// <summary>
        /// Each reference is replaced through its setter, so old actions are disabled and callbacks
        /// moved by SwapAction; a reference whose map or action is not found in the new asset
        /// becomes null.
        /// </summary>
        internal void SetActionsAsset(InputActionAsset actionsAsset)
        {
            triggerPress = UserInputsBase.UpdateReferenceForNewAsset(actionsAsset, triggerPress);
            trigger = UserInputsBase.UpdateReferenceForNewAsset(actionsAsset, trigger);
            grip = UserInputsBase.UpdateReferenceForNewAsset(actionsAsset, grip);
            primaryButton = UserInputsBase.UpdateReferenceForNewAsset(actionsAsset, primaryButton);
            secondaryButton = UserInputsBase.UpdateReferenceForNewAsset(actionsAsset, secondaryButton);
            thumbstick = UserInputsBase.UpdateReferenceForNewAsset(actionsAsset, thumbstick);
            haptic = UserInputsBase.UpdateReferenceForNewAsset(actionsAsset, haptic);
        }
        
        /// <summary>
        /// Haptic is left out here: it is enabled with the others but never subscribed.
        /// </summary>
        internal void SetActionCallbacks(bool install)
        {
            _actionsHooked = install;
            UserInputsBase.SetActionCallback(_triggerPressAction, _onTriggerPressDelegate, install);
            UserInputsBase.SetActionCallback(_triggerAction, _onTriggerDelegate, install);
            UserInputsBase.SetActionCallback(_gripAction, _onGripDelegate, install);
            UserInputsBase.SetActionCallback(_primaryButtonAction, _onPrimaryButtonDelegate, install);
            UserInputsBase.SetActionCallback(_secondaryButtonAction, _onSecondaryButtonDelegate, install);
            UserInputsBase.SetActionCallback(_thumbstickAction, _onThumbstickDelegate, install);
        }
        
        internal void EnableAllActions()
        {
            // Haptic is enabled together with the rest even though no callback is attached to it.
            UserInputsBase.EnableInputAction(_triggerPressAction);
            UserInputsBase.EnableInputAction(_triggerAction);
            UserInputsBase.EnableInputAction(_gripAction);
            UserInputsBase.EnableInputAction(_primaryButtonAction);
            UserInputsBase.EnableInputAction(_secondaryButtonAction);
            UserInputsBase.EnableInputAction(_thumbstickAction);
            UserInputsBase.EnableInputAction(_hapticAction);
        }
    }

    /// <summary>
    /// Names a controller action; the subclasses hold its current value.
    /// </summary>
    internal abstract class XRInputAction
    {
        public string name { get; private set; }

        public XRInputAction(string name)
        {
            this.name = name;
        }
    }

    internal class XRInputActionBool : XRInputAction
    {
        /// <summary>
        /// UpdateValue stores the frame in which it saw a down or up edge; isDown and isUp compare
        /// that frame with Time.frameCount, so each reads true only during the frame that recorded
        /// it.
        /// </summary>
        private float _downFrame;
        private float _upFrame;

        public bool isPressed { get; protected set; }
        public bool isDown => Time.frameCount == _downFrame;
        public bool isUp => Time.frameCount == _upFrame;
        
        public XRInputActionBool(string name)
            : base(name) { }

        internal void UpdateValue(bool isDown, bool isPressed, bool isUp)
        {
            this.isPressed = isPressed;

            if (isDown)
            {
                _downFrame = Time.frameCount;
            }

            if (isUp)
            {
                _upFrame = Time.frameCount;
            }
        }
    }

    internal class XRInputActionFloat : XRInputAction
    {
        public float value { get; private set; }

        public XRInputActionFloat(string name)
            : base(name) { }

        internal void UpdateValue(float value)
        {
            this.value = value;
        }
    }
    
    public class OpenXRInputs : UserInputsBase
    {
        /// <summary>
        /// A stick Y above this value starts a teleport press.
        /// </summary>
        private const float __TELEPORTATION_TRIGGER_VALUE = 0.8f;
        
        [SerializeField]
        [Required]
        private HandControllerModelHandler _leftControllerModel;

        [SerializeField]
        [Required]
        private HandControllerModelHandler _rightControllerModel;
        
        [SerializeField] private HandInputActions _leftActions;
        [SerializeField] private HandInputActions _rightActions;

        public HandControllerModelHandler leftControllerModel => _leftControllerModel;
        public HandControllerModelHandler rightControllerModel => _rightControllerModel;
        /// <summary>
        /// Read from the left model alone; ChangeControllerModel writes both models, so the two
        /// agree.
        /// </summary>
        public UserBase.ControllerType currentControllerType => _leftControllerModel.currentControllerType;
        
        protected override bool doInputModuleUpdate => true;

        public override void GenerateReplayId()
        {
            ApplyNewReplayId("_0000__main_user-input");
        }

        public override InputActionAsset actionsAsset
        {
            get => _actionsAsset;
            set
            {
                if (value != _actionsAsset)
                {
                    // Callbacks are removed first so they come off the old actions.
                    // SetActionsAsset then runs with the hooked flag false, and HookActions
                    // reinstalls the callbacks on the new references.
                    UnhookActions();
                    _actionsAsset = value;

                    _leftActions.SetActionsAsset(_actionsAsset);
                    _rightActions.SetActionsAsset(_actionsAsset);

                    HookActions();
                }
            }
        }

        public HandInputActions leftActions => _leftActions;
        public HandInputActions rightActions => _rightActions;

        public override IEnumerator AsyncInit()
        {
            // The base creates _left and _right and hooks the actions, so it must finish before
            // the models are initialized and the haptic events subscribed.
            yield return base.AsyncInit();
            
            _leftControllerModel.Init(_left as ControllerInput);
            _left.OnHapticFeedback += SendHapticImpulse;

            _rightControllerModel.Init(_right as ControllerInput);
            _right.OnHapticFeedback += SendHapticImpulse;
        }

        internal Transform GetRayOffsetAnchor(Side side)
        {
            // Any side other than Right resolves to the left model.
            return side == Side.Right ? _rightControllerModel.GetRayOffsetAnchor() : _leftControllerModel.GetRayOffsetAnchor();
        }

        public override void ReplayPreUpdate()
        {
            base.ReplayPreUpdate();
            
            // Must be triggered after the Update ensures the last frame state will be sent on next ReplayPreUpdate signal
            _leftControllerModel.DoUpdate();
            _rightControllerModel.DoUpdate();
        }

        protected override void HookActions()
        {
            // The flag prevents a second subscription, which would deliver every event twice.
            if (!_actionsHooked)
            {
                HookHand(_leftActions, _left);
                HookHand(_rightActions, _right);
                
                // Callbacks for both hands are built before installation, so the first hook never
                // installs a null delegate.
                SetActionCallbacks(true);
            }
        }

        private void HookHand(HandInputActions hand, ControllerInput controllerInput)
        {
            // ??= keeps the first lambda for each hand; a new lambda would be a different delegate
            // and could not unsubscribe the one already installed.
            hand._onTriggerPressDelegate ??= (context) => OnTriggerPress(context, controllerInput);
            hand._onTriggerDelegate ??= (context) => OnTrigger(context, controllerInput);
            hand._onGripDelegate ??= (context) => OnGrip(context, controllerInput);
            hand._onPrimaryButtonDelegate ??= (context) => OnPrimaryButton(context, controllerInput);
            hand._onSecondaryButtonDelegate ??= (context) => OnSecondButton(context, controllerInput);
            hand._onThumbstickDelegate ??= (context) => OnThumbstick(context, controllerInput);
        }

        protected override void EnableAllActions()
        {
            _leftActions.EnableAllActions();
            _rightActions.EnableAllActions();
        }

        protected override void SetActionCallbacks(bool install)
        {
            _actionsHooked = install;
            
            _leftActions.SetActionCallbacks(install);
            _rightActions.SetActionCallbacks(install);
        }

        private void OnTriggerPress(InputAction.CallbackContext context, ControllerInput controller)
        {
            ProcessEvent(ButtonID.TRIGGER_PRESS, context, controller);
            DoActionPressedHapticFeedback(context, controller);
        }

        private void OnTrigger(InputAction.CallbackContext context, ControllerInput controller)
        {
            // Runs on both performed and canceled, so the axis also receives the value read when
            // the action is canceled.
            var value = context.ReadValue<float>();
            controller.UpdateAxisValue(ButtonID.TRIGGER, value);
        }

        private void OnGrip(InputAction.CallbackContext context, ControllerInput controller)
        {
            var value = context.ReadValue<float>();
            controller.UpdateAxisValue(ButtonID.GRIP, value);
        }

        private void OnPrimaryButton(InputAction.CallbackContext context, ControllerInput controller)
        {
            // The physical primary button is reported as A on the right hand and X on the left,
            // then also as ANY_BUTTON and ANY; the secondary button raises no such combined
            // events.
            if (controller.side == Side.Right)
            {
                ProcessEvent(ButtonID.A, context, controller);
            }
            else
            {
                ProcessEvent(ButtonID.X, context, controller);
            }

            ProcessEvent(ButtonID.ANY_BUTTON, context, controller);
            ProcessEvent(ButtonID.ANY, context, controller);
            DoActionPressedHapticFeedback(context, controller);
        }

        private void OnSecondButton(InputAction.CallbackContext context, ControllerInput controller)
        {
            if (controller.side == Side.Right)
            {
                ProcessEvent(ButtonID.B, context, controller);
            }
            else
            {
                ProcessEvent(ButtonID.Y, context, controller);
            }
            
            DoActionPressedHapticFeedback(context, controller);
        }

        private void OnThumbstick(InputAction.CallbackContext context, ControllerInput controller)
        {
            // Both axes are forwarded first, so the controller carries the raw stick values
            // whether or not a virtual button changes.
            var input = context.ReadValue<Vector2>();
            controller.UpdateAxisValue(ButtonID.THUMBSTICK_X, input.x);
            controller.UpdateAxisValue(ButtonID.THUMBSTICK_Y, input.y);
            
            // Teleport management
            var buttonTeleport = controller.GetButton(ButtonID.TELEPORT);
            bool isDown = false, isPressed = false, isUp = false;
            
            // Hysteresis: a press starts only when Y exceeds 0.8, but it holds while the stick
            // stays more than 0.15 from center in any direction. For example, (0, 0.9) presses;
            // sliding to (0.5, 0.1), magnitude about 0.51, still holds; (0.05, 0.05), magnitude
            // about 0.07, releases and sets isUp.
            if (!buttonTeleport.isPressed)
            {
                isPressed = (input.y > __TELEPORTATION_TRIGGER_VALUE);
            }
            else
            {
                isPressed = input.magnitude > 0.15f;
            }
            
            // A down edge needs the button to have been neither pressed nor already down, so
            // holding the stick produces isDown only once.
            isDown = isPressed && (!buttonTeleport.isDown && !buttonTeleport.isPressed);
            isUp = !isPressed && buttonTeleport.isPressed;
            
            controller.UpdateButtonValues(ButtonID.TELEPORT, isDown, isPressed, isUp);
            
            if (buttonTeleport.isDown) Haptics.InputDownFeedback(controller);
            
            // Facto management
            var buttonFacto = controller.GetButton(ButtonID.FACTO);
            // Here isPressed still holds the teleport state, so FACTO (Y below -0.8) cannot be
            // pressed while teleport is held. Unlike teleport, it has no hysteresis and releases
            // as soon as Y rises to -0.8 or above.
            isPressed = input.y < -0.8f && !isPressed;
            isDown = isPressed && !buttonFacto.isPressed;
            isUp = !isPressed && buttonFacto.isPressed;

            if (isDown)
            {
                Haptics.InputDownFeedback(controller);
            }

            controller.UpdateButtonValues(ButtonID.FACTO, isDown, isPressed, isUp);
        }
        
        protected void ProcessEvent(ButtonID button, InputAction.CallbackContext context, ControllerInput controllerInput)
        {
            // State comes from the action's frame-based queries rather than from the callback
            // phase, so it is the same whether a performed or a canceled event delivered it.
            bool isDown = context.action.WasPressedThisFrame();
            bool isPressed = context.action.IsPressed();
            bool isUp = context.action.WasReleasedThisFrame();

            UpdateButton(button, isDown, isPressed, isUp, controllerInput);
        }
        
        internal void ChangeControllerModel(UserBase.ControllerType controllerType)
        {
            _leftControllerModel.currentControllerType = controllerType;
            _rightControllerModel.currentControllerType = controllerType;
        }

        /// <summary>
        /// Vibrates only on the frame the action went down, not on release events.
        /// </summary>
        private void DoActionPressedHapticFeedback(InputAction.CallbackContext context, ControllerInput controller)
        {
            if (context.action.WasPressedThisFrame())
            {
                Haptics.InputDownFeedback(controller);
            }
        }
        
        private void SendHapticImpulse(IControllerInput input, float durationSeconds, float amplitude, float frequency)
        {
            if (input.side != Side.Left)
            {
                var handRight = _rightActions.haptic;
                return;
            }     
            
            var handLeft = _leftActions.haptic;
        }
    }
}
