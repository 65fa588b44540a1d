/*
 * Lets two users drive one rig by feeding Unity Input System actions into the same _left and
 * _right button and axis state. Nine InputActionReference fields each pair with a cached delegate
 * and an On* handler; changing actionsAsset unhooks, rebinds each reference through its setter,
 * then hooks again. HookActions fills in missing delegates once and installs them through
 * SetActionCallbacks, which also records the hooked flag. Every handler, button or axis, writes
 * the same value to both sides without checking their active flags, and doInputModuleUpdate
 * returns false, so the base does not run the per-frame module update for this class.
 */
using System;
using UnityEngine.InputSystem;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Version of input processing and unification that allows cooperation-of-two users.
    /// ie two people imputting to the same rig with one device each.
    /// </summary>
    public class CollaborativeInputs : UserInputsBase
    {
        #region Serialized fields

        /// <summary>
        /// Inspector-assigned references; each is matched by name with a delegate field and an On*
        /// handler below, and all three places must change together when an action is added.
        /// </summary>
        [UnityEngine.SerializeField]
        private InputActionReference _moveAction;

        [UnityEngine.SerializeField]
        private InputActionReference _rotateAction;

        [UnityEngine.SerializeField]
        private InputActionReference _actionAction;

        [UnityEngine.SerializeField]
        private InputActionReference _releaseAction;

        [UnityEngine.SerializeField]
        private InputActionReference _escapeAction;

        [UnityEngine.SerializeField]
        private InputActionReference _teleportAction;

        [UnityEngine.SerializeField]
        private InputActionReference _secondaryActionAction;

        [UnityEngine.SerializeField]
        private InputActionReference _sprintAction;

        [UnityEngine.SerializeField]
        private InputActionReference _scrollAction;

        #endregion Serialized fields

        #region Internal fields

        /// <summary>
        /// Stay null until HookActions first runs and are reused afterwards. The accessors pass
        /// these fields to SwapAction, so a swap made before hooking receives a null delegate.
        /// </summary>
        Action<InputAction.CallbackContext> _onMoveDelegate;
        Action<InputAction.CallbackContext> _onRotateDelegate;
        Action<InputAction.CallbackContext> _onActionDelegate;
        Action<InputAction.CallbackContext> _onReleaseDelegate;
        Action<InputAction.CallbackContext> _onEscapeDelegate;
        Action<InputAction.CallbackContext> _onTeleportDelegate;
        Action<InputAction.CallbackContext> _onSecondaryActionDelegate;
        Action<InputAction.CallbackContext> _onSprintDelegate;
        Action<InputAction.CallbackContext> _onScrollDelegate;

        #endregion Internal fields

        #region Input Module

        /// <summary>
        /// Whether this input processing type should be calling input.Update in Update()
        /// or whether it has other plans.
        /// 
        /// ClassicInputs has active development of their input state, whilst CollaborativeInputs
        /// updates this over its own input stream's own frequency.
        /// </summary>
        protected override bool doInputModuleUpdate
        {
            // A constant false, so the base skips the input module update every frame for this
            // class, the opposite of ClassicInputs.
            get { return false; }
        }

        public override void GenerateReplayId()
        {
            // Fixed id shared by every CollaborativeInputs instance and different from the
            // ClassicInputs id, keeping the two input streams apart in replays.
            this.ApplyNewReplayId("_0000__secondary_user-input");
        }

        #endregion Input Module

        #region Inputs

        #region Setup and Unpack pattern

        /// <summary>
        /// InputActionAsset that contains all actions for this style of inputs.
        /// Must match exactly.
        /// 
        /// Setting this value will automatically unpack the assets values among internal fields.
        /// </summary>
        public override InputActionAsset actionsAsset
        {
            get
            {
                return this._actionsAsset;
            }
            set
            {
                // Assigning the same asset instance again is a no-op; only a different reference
                // triggers the unhook, rebind and hook sequence.
                if (value != this._actionsAsset)
                {
                    // Must come before the fields change, so callbacks are removed from the
                    // actions of the asset being replaced.
                    this.UnhookActions();

                    this._actionsAsset = value;

                    // copyou-typou for each action field here, sorry
                    this.move = UpdateReferenceForNewAsset(this._actionsAsset, this.move);
                    // Assigning through the property rather than the field routes each new
                    // reference through SwapAction; UpdateReferenceForNewAsset gets the new asset
                    // and the current reference and returns the replacement.
                    this.rotate = UpdateReferenceForNewAsset(this._actionsAsset, this.rotate);
                    this.action = UpdateReferenceForNewAsset(this._actionsAsset, this.action);
                    this.release = UpdateReferenceForNewAsset(this._actionsAsset, this.release);
                    this.escape = UpdateReferenceForNewAsset(this._actionsAsset, this.escape);
                    this.teleport = UpdateReferenceForNewAsset(this._actionsAsset, this.teleport);
                    this.secondaryAction = UpdateReferenceForNewAsset(this._actionsAsset, this.secondaryAction);
                    this.sprint = UpdateReferenceForNewAsset(this._actionsAsset, this.sprint);
                    this.scroll = UpdateReferenceForNewAsset(this._actionsAsset, this.scroll);

                    // Hooks the rebound references; it returns at once if the hooked flag is still
                    // set.
                    this.HookActions();
                }
            }
        }
        #endregion Setup and Unpack pattern

        #region Accessors

        /// <summary>
        /// Movement Input Axis, equivalent to Input.GetAxis("Horizontal") or Input.GetAxis("Vertical") respectively.
        /// Single vector2 used to give motion in all cardinal directions.
        /// </summary>
        public InputActionReference move
        {
            get
            {
                return this._moveAction;
            }
            set
            {
                // SwapAction gets the field by ref, the current hooked flag and this action's
                // cached delegate; the remaining accessors repeat this with their own pair.
                SwapAction(ref this._moveAction, value, this._actionsHooked, this._onMoveDelegate);
            }
        }

        /// <summary>
        /// Rotate Input Axis when not rotating head, equivalent to Input.GetAxis("Mouse X") and Input.GetAxis("Mouse Y") respectively.
        /// Single vector2 used to give turning in all cardinal directions.
        /// </summary>
        public InputActionReference rotate
        {
            get
            {
                return this._rotateAction;
            }
            set
            {
                SwapAction(ref this._rotateAction, value, this._actionsHooked, this._onRotateDelegate);
            }
        }

        /// <summary>
        /// Equivalent to Input.GetButtonDown("Fire1").
        /// If the user has backed-off from holding (normally) for some time, this will indicate a reset.
        /// </summary>
        public InputActionReference action
        {
            get
            {
                return this._actionAction;
            }
            set
            {
                SwapAction(ref this._actionAction, value, this._actionsHooked, this._onActionDelegate);
            }
        }

        /// <summary>
        /// Equivalent to inverse of Input.GetButtonDown("Fire1").
        /// </summary>
        public InputActionReference release
        {
            get
            {
                return this._releaseAction;
            }
            set
            {
                SwapAction(ref this._releaseAction, value, this._actionsHooked, this._onReleaseDelegate);
            }
        }

        /// <summary>
        /// Escape.
        /// 
        /// Equivalent to Input.GetButtonDown("Fire3").
        /// </summary>
        public InputActionReference escape
        {
            get
            {
                return this._escapeAction;
            }
            set
            {
                SwapAction(ref this._escapeAction, value, this._actionsHooked, this._onEscapeDelegate);
            }
        }

        /// <summary>
        /// Teleport.
        /// 
        /// Equivalent to Input.GetButtonDown("Jump").
        /// </summary>
        public InputActionReference teleport
        {
            get
            {
                return this._teleportAction;
            }
            set
            {
                SwapAction(ref this._teleportAction, value, this._actionsHooked, this._onTeleportDelegate);
            }
        }

        /// <summary>
        /// Equivalent to Input.GetButtonDown("Fire2");
        /// </summary>
        public InputActionReference secondaryAction
        {
            get
            {
                return this._secondaryActionAction;
            }
            set
            {
                SwapAction(ref this._secondaryActionAction, value, this._actionsHooked, this._onSecondaryActionDelegate);
            }
        }

        public InputActionReference sprint
        {
            get
            {
                return this._sprintAction;
            }
            set
            {
                SwapAction(ref this._sprintAction, value, this._actionsHooked, this._onSprintDelegate);
            }
        }

        public InputActionReference scroll
        {
            get
            {
                return this._scrollAction;
            }
            set
            {
                SwapAction(ref this._scrollAction, value, this._actionsHooked, this._onScrollDelegate);
            }
        }

        #endregion Accessors

        #region De/Activation callback management

        /// <summary>
        /// Hooks methods to be called on user events.
        /// </summary>
        protected override void HookActions()
        {
            // Guard against double installation through this path: it stays a no-op until
            // SetActionCallbacks(false) clears the flag.
            if (this._actionsHooked) { return; }

            // Each handler is wrapped in a delegate only once and kept, so removal and later swaps
            // use the same instance that was installed.
            if (this._onMoveDelegate == null) { this._onMoveDelegate = this.OnMove; }
            if (this._onRotateDelegate == null) { this._onRotateDelegate = this.OnRotate; }
            if (this._onActionDelegate == null) { this._onActionDelegate = this.OnAction; }
            if (this._onReleaseDelegate == null) { this._onReleaseDelegate = this.OnRelease; }
            if (this._onEscapeDelegate == null) { this._onEscapeDelegate = this.OnEscape; }
            if (this._onSecondaryActionDelegate == null) { this._onSecondaryActionDelegate = this.OnSecondaryAction; }
            if (this._onTeleportDelegate == null) { this._onTeleportDelegate = this.OnTeleport; }
            if (this._onSprintDelegate == null) { this._onSprintDelegate = this.OnSprint; }
            if (this._onScrollDelegate == null) { this._onScrollDelegate = this.OnScroll; }

            // Installs all nine handlers and sets _actionsHooked to true in one step.
            this.SetActionCallbacks(true);
        }

        /// <summary>
        /// Activates callbacks for every tracked input then.
        /// Intended to only be called when opening... another world.
        /// </summary>
        protected override void EnableAllActions()
        {
            // This only calls EnableInputAction on each reference; it adds no callbacks, so it
            // does not replace HookActions.
            EnableInputAction(this._moveAction);
            EnableInputAction(this._rotateAction);
            EnableInputAction(this._actionAction);
            EnableInputAction(this._releaseAction);
            EnableInputAction(this._escapeAction);
            EnableInputAction(this._teleportAction);
            EnableInputAction(this._secondaryActionAction);
            EnableInputAction(this._sprintAction);
            EnableInputAction(this._scrollAction);
        }

        protected override void SetActionCallbacks(bool install)
        {
            // Recorded before any callback is touched, and it always matches the request even if
            // some references are null.
            this._actionsHooked = install;

            // All nine pairs share the one install flag, so the actions are always hooked or
            // unhooked as a set.
            SetActionCallback(this._moveAction, this._onMoveDelegate, install);
            SetActionCallback(this._rotateAction, this._onRotateDelegate, install);
            SetActionCallback(this._actionAction, this._onActionDelegate, install);
            SetActionCallback(this._releaseAction, this._onReleaseDelegate, install);
            SetActionCallback(this._escapeAction, this._onEscapeDelegate, install);
            SetActionCallback(this._teleportAction, this._onTeleportDelegate, install);
            SetActionCallback(this._secondaryActionAction, this._onSecondaryActionDelegate, install);
            SetActionCallback(this._sprintAction, this._onSprintDelegate, install);
            SetActionCallback(this._scrollAction, this._onScrollDelegate, install);
        }
        #endregion De/Activation callback management

        #region Input Callback Methods

        void OnMove(InputAction.CallbackContext context)
        {
            // A move of (-1, 0.25) sets the left-stick horizontal axis to -1 and the vertical axis
            // to 0.25, identically on both sides, so either user's device drives the same
            // movement.
            UnityEngine.Vector2 vector = context.action.ReadValue<UnityEngine.Vector2>();
            this._left.UpdateAxisValue(ButtonID.Axis_LeftStick_Hroizontal, vector.x);
            this._right.UpdateAxisValue(ButtonID.Axis_LeftStick_Hroizontal, vector.x);
            this._left.UpdateAxisValue(ButtonID.Axis_LeftStick_Vertical, vector.y);
            this._right.UpdateAxisValue(ButtonID.Axis_LeftStick_Vertical, vector.y);
        }

        void OnRotate(InputAction.CallbackContext context)
        {
            UnityEngine.Vector2 vector = context.action.ReadValue<UnityEngine.Vector2>();
            // Rotation goes to the right-stick axes of both sides, x to horizontal and y to
            // vertical.
            this._left.UpdateAxisValue(ButtonID.Axis_RightStick_Hroizontal, vector.x);
            this._right.UpdateAxisValue(ButtonID.Axis_RightStick_Hroizontal, vector.x);
            this._left.UpdateAxisValue(ButtonID.Axis_RightStick_Vertical, vector.y);
            this._right.UpdateAxisValue(ButtonID.Axis_RightStick_Vertical, vector.y);
        }

        void OnAction(InputAction.CallbackContext context)
        {
            // Primary action becomes Action_A and release becomes Action_B below, two distinct
            // buttons rather than one press and its release.
            this.ProcessEvent(ButtonID.Action_A, context);
        }

        void OnRelease(InputAction.CallbackContext context)
        {
            this.ProcessEvent(ButtonID.Action_B, context);
        }

        void OnSecondaryAction(InputAction.CallbackContext context)
        {
            this.ProcessEvent(ButtonID.Action_SecondaryA, context);
        }

        void OnEscape(InputAction.CallbackContext context)
        {
            // Escape shares Action_EscapeOptions with the ClassicInputs main menu action, and
            // teleport below is recorded as Joystick_Click.
            this.ProcessEvent(ButtonID.Action_EscapeOptions, context);
        }

        void OnTeleport(InputAction.CallbackContext context)
        {
            this.ProcessEvent(ButtonID.Joystick_Click, context);
        }

        void OnSprint(InputAction.CallbackContext context)
        {
            // Sprint is recorded as Stick_RightAlt; there is no crouch mapping here, so
            // Stick_LeftAlt is never set by this class.
            this.ProcessEvent(ButtonID.Stick_RightAlt, context);
        }

        void OnScroll(InputAction.CallbackContext context)
        {
            // Clamped to -1 to 1 before storing: 3 becomes 1, 0.4 stays 0.4, and -50 becomes -1,
            // then the result is written to both sides.
            float clamped = UnityEngine.Mathf.Clamp(context.action.ReadValue<float>(), -1f, 1f);
            this._left.UpdateAxisValue(ButtonID.Misc_ScrollDelta, clamped);
            this._right.UpdateAxisValue(ButtonID.Misc_ScrollDelta, clamped);
        }

        #endregion Input Callback Methods

        #region Boilerplate calling pattern

        /// <summary>
        /// Interpretation step between all inputs and all previously established states.
        /// </summary>
        /// <param name="button">Unity native equivalent ButtonID to update</param>
        /// <param name="context">The Callback Context produced by the InputSystem.</param>
        private void ProcessEvent(ButtonID button, InputAction.CallbackContext context)
        {
            // Only the action is taken from the context; the flags come from its frame queries.
            // For example, on the frame a button is released, up is true while down and pressed
            // are false.
            bool down = context.action.WasPressedThisFrame();
            bool pressed = context.action.IsPressed();
            bool up = context.action.WasReleasedThisFrame();

            // Both sides are updated unconditionally, unlike the ClassicInputs version, which
            // skips any side whose active flag is false.
            UpdateButton(button, down, pressed, up, this._left);
            UpdateButton(button, down, pressed, up, this._right);
        }

        #endregion Boilerplate calling pattern

        #endregion Inputs
    }
}
