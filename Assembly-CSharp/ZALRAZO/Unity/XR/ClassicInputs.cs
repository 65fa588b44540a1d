/*
 * Bridges Unity Input System actions to per-side button and axis state held in _left and _right.
 * Nine InputActionReference fields each pair with a cached delegate and an On* handler. Setting
 * actionsAsset unhooks, rebinds every reference through its property setter, and hooks again, in
 * that order. HookActions creates any missing delegates, then installs them all through
 * SetActionCallbacks, which also records the hooked flag. Axis handlers write the same value to
 * both sides, while button handlers go through ProcessEvent, which reads press, hold and release
 * flags from the action and updates only the sides whose active flag is set.
 */
using System;
using UnityEngine.InputSystem;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Version of input processing and unification that follows 'Classic' XR standards.
    /// Four cardinal directions, subject to reinterpretation mid-way.
    /// </summary>
    public class ClassicInputs : UserInputsBase
    {
        #region Serialized fields

        /// <summary>
        /// Assigned in the inspector; each of the nine references is paired by name with a delegate
        /// field below and an On* handler, and that pairing must be kept when adding or removing an
        /// action.
        /// </summary>
        [UnityEngine.SerializeField]
        private InputActionReference _moveAction;

        [UnityEngine.SerializeField]
        private InputActionReference _rotateAction;

        [UnityEngine.SerializeField]
        private InputActionReference _actionAction;

        [UnityEngine.SerializeField]
        private InputActionReference _secondaryActionAction;

        [UnityEngine.SerializeField]
        private InputActionReference _releaseAction;

        [UnityEngine.SerializeField]
        private InputActionReference _mainMenuViewAction;

        [UnityEngine.SerializeField]
        private InputActionReference _crouchAction;

        [UnityEngine.SerializeField]
        private InputActionReference _sprintAction;

        [UnityEngine.SerializeField]
        private InputActionReference _scrollAction;

        #endregion Serialized fields

        #region Internal fields

        /// <summary>
        /// Handler delegates stay null until HookActions first runs, then are reused for every
        /// later install and removal. The property setters hand these fields to SwapAction, so a
        /// reference swapped before the first hook is passed a null delegate.
        /// </summary>
        Action<InputAction.CallbackContext> _onMoveDelegate;
        Action<InputAction.CallbackContext> _onRotateDelegate;
        Action<InputAction.CallbackContext> _onActionDelegate;
        Action<InputAction.CallbackContext> _onSecondaryActionDelegate;
        Action<InputAction.CallbackContext> _onReleaseDelegate;
        Action<InputAction.CallbackContext> _onMainMenuViewDelegate;
        Action<InputAction.CallbackContext> _onCrouchDelegate;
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
            // Returns a constant, so the base always runs the input module update each frame for
            // this class; CollaborativeInputs returns false instead.
            get { return true; }
        }

        public override void GenerateReplayId()
        {
            // The id is a fixed string, so every ClassicInputs instance applies the same replay
            // id, distinct from the one CollaborativeInputs applies.
            this.ApplyNewReplayId("_0000__main_user-input");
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
                // Reference comparison: assigning the asset already in use skips the whole unhook,
                // rebind and hook sequence.
                if (value != this._actionsAsset)
                {
                    // Runs while the fields still hold references from the old asset, so callbacks
                    // come off those actions before the references are replaced.
                    this.UnhookActions();

                    this._actionsAsset = value;

                    // copyou-typou for each action field here, sorry
                    this.move = UpdateReferenceForNewAsset(this._actionsAsset, this.move);
                    // Like the line above, this goes through the property setter rather than the
                    // backing field, so SwapAction sees the change; UpdateReferenceForNewAsset
                    // receives the new asset and the current reference, and its result becomes the
                    // new reference.
                    this.rotate = UpdateReferenceForNewAsset(this._actionsAsset, this.rotate);
                    this.action = UpdateReferenceForNewAsset(this._actionsAsset, this.action);
                    this.secondaryAction = UpdateReferenceForNewAsset(this._actionsAsset, this.secondaryAction);
                    this.release = UpdateReferenceForNewAsset(this._actionsAsset, this.release);
                    this.mainMenuView = UpdateReferenceForNewAsset(this._actionsAsset, this.mainMenuView);
                    this.crouch = UpdateReferenceForNewAsset(this._actionsAsset, this.crouch);
                    this.sprint = UpdateReferenceForNewAsset(this._actionsAsset, this.sprint);
                    this.scroll = UpdateReferenceForNewAsset(this._actionsAsset, this.scroll);

                    // Installs callbacks on the rebound references; it returns early if the hooked
                    // flag is still true at this point.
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
                // The field is passed by ref together with the current hooked flag and this
                // action's cached delegate; every accessor below follows the same pattern with its
                // own field and delegate.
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
        /// The action to toggle display/view of the 'main' ui in game.
        /// </summary>
        public InputActionReference mainMenuView
        {
            get
            {
                return this._mainMenuViewAction;
            }
            set
            {
                SwapAction(ref this._mainMenuViewAction, value, this._actionsHooked, this._onMainMenuViewDelegate);
            }
        }

        public InputActionReference crouch
        {
            get
            {
                return this._crouchAction;
            }
            set
            {
                SwapAction(ref this._crouchAction, value, this._actionsHooked, this._onCrouchDelegate);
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
        /// Activates methods to be called on user events.
        /// </summary>
        protected override void HookActions()
        {
            // Repeated calls do nothing until SetActionCallbacks(false) clears the flag, so this
            // path cannot install the handlers twice.
            if (this._actionsHooked) { return; }

            // Each delegate is built once from its On* method and kept, so later removals and
            // SwapAction calls use the same instance that was installed.
            if (this._onMoveDelegate == null) { this._onMoveDelegate = this.OnMove; }
            if (this._onRotateDelegate == null) { this._onRotateDelegate = this.OnRotate; }
            if (this._onActionDelegate == null) { this._onActionDelegate = this.OnAction; }
            if (this._onSecondaryActionDelegate == null) { this._onSecondaryActionDelegate = this.OnSecondaryAction; }
            if (this._onReleaseDelegate == null) { this._onReleaseDelegate = this.OnRelease; }
            if (this._onMainMenuViewDelegate == null) { this._onMainMenuViewDelegate = this.OnMainMenuView; }
            if (this._onCrouchDelegate == null) { this._onCrouchDelegate = this.OnCrouch; }
            if (this._onSprintDelegate == null) { this._onSprintDelegate = this.OnSprint; }
            if (this._onScrollDelegate == null) { this._onScrollDelegate = this.OnScroll; }

            // Besides installing every handler, this sets _actionsHooked to true, which is what
            // the guard above checks.
            this.SetActionCallbacks(true);
        }

        /// <summary>
        /// Activates callbacks for every tracked input then.
        /// Intended to only be called when opening... another world.
        /// </summary>
        protected override void EnableAllActions()
        {
            // Enabling is separate from hooking: this method installs no callbacks and only calls
            // EnableInputAction on each of the nine references.
            EnableInputAction(this._moveAction);
            EnableInputAction(this._rotateAction);
            EnableInputAction(this._actionAction);
            EnableInputAction(this._secondaryActionAction);
            EnableInputAction(this._releaseAction);
            EnableInputAction(this._mainMenuViewAction);
            EnableInputAction(this._crouchAction);
            EnableInputAction(this._sprintAction);
            EnableInputAction(this._scrollAction);
        }

        protected override void SetActionCallbacks(bool install)
        {
            // The flag is recorded first and always equals the request, whether or not individual
            // references or delegates are null.
            this._actionsHooked = install;

            // The same install flag is applied to all nine pairs, so hooking and unhooking always
            // cover every action together.
            SetActionCallback(this._moveAction, this._onMoveDelegate, install);
            SetActionCallback(this._rotateAction, this._onRotateDelegate, install);
            SetActionCallback(this._actionAction, this._onActionDelegate, install);
            SetActionCallback(this._secondaryActionAction, this._onSecondaryActionDelegate, install);
            SetActionCallback(this._releaseAction, this._onReleaseDelegate, install);
            SetActionCallback(this._mainMenuViewAction, this._onMainMenuViewDelegate, install);
            SetActionCallback(this._crouchAction, this._onCrouchDelegate, install);
            SetActionCallback(this._sprintAction, this._onSprintDelegate, install);
            SetActionCallback(this._scrollAction, this._onScrollDelegate, install);
        }
        #endregion De/Activation callback management

        #region Input Callback Methods

        void OnMove(InputAction.CallbackContext context)
        {
            // The vector is split per component: a move of (0.5, -1) sets the left-stick
            // horizontal axis to 0.5 and the vertical axis to -1 on both sides, without checking
            // the active flag that ProcessEvent uses.
            UnityEngine.Vector2 vector = context.action.ReadValue<UnityEngine.Vector2>();
            this._left.UpdateAxisValue(ButtonID.Axis_LeftStick_Hroizontal, vector.x);
            this._right.UpdateAxisValue(ButtonID.Axis_LeftStick_Hroizontal, vector.x);
            this._left.UpdateAxisValue(ButtonID.Axis_LeftStick_Vertical, vector.y);
            this._right.UpdateAxisValue(ButtonID.Axis_LeftStick_Vertical, vector.y);
        }

        void OnRotate(InputAction.CallbackContext context)
        {
            UnityEngine.Vector2 vector = context.action.ReadValue<UnityEngine.Vector2>();
            // Rotation feeds the right-stick axes in the same way, x to horizontal and y to
            // vertical, on both sides regardless of the active flag.
            this._left.UpdateAxisValue(ButtonID.Axis_RightStick_Hroizontal, vector.x);
            this._right.UpdateAxisValue(ButtonID.Axis_RightStick_Hroizontal, vector.x);
            this._left.UpdateAxisValue(ButtonID.Axis_RightStick_Vertical, vector.y);
            this._right.UpdateAxisValue(ButtonID.Axis_RightStick_Vertical, vector.y);
        }

        void OnAction(InputAction.CallbackContext context)
        {
            // Primary action is recorded as Action_A; release below is recorded as Action_B, a
            // separate button rather than the release of Action_A.
            this.ProcessEvent(ButtonID.Action_A, context);
        }

        void OnSecondaryAction(InputAction.CallbackContext context)
        {
            this.ProcessEvent(ButtonID.Action_SecondaryA, context);
        }

        void OnRelease(InputAction.CallbackContext context)
        {
            this.ProcessEvent(ButtonID.Action_B, context);
        }

        void OnMainMenuView(InputAction.CallbackContext context)
        {
            // The main menu action is recorded under Action_EscapeOptions, the same id
            // CollaborativeInputs uses for its escape action.
            this.ProcessEvent(ButtonID.Action_EscapeOptions, context);
        }

        void OnCrouch(InputAction.CallbackContext context)
        {
            // Crouch and sprint are recorded as Stick_LeftAlt and Stick_RightAlt respectively.
            this.ProcessEvent(ButtonID.Stick_LeftAlt, context);
        }

        void OnSprint(InputAction.CallbackContext context)
        {
            this.ProcessEvent(ButtonID.Stick_RightAlt, context);
        }

        void OnScroll(InputAction.CallbackContext context)
        {
            // Scroll is limited to the range -1 to 1: a reading of 120 is stored as 1, -0.3 stays
            // -0.3, and -5 becomes -1. Like the other axes it goes to both sides regardless of
            // active.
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
        protected void ProcessEvent(ButtonID button, InputAction.CallbackContext context)
        {
            // The context is used only to reach its action; the three flags come from the action's
            // frame queries. On a press frame this gives down and pressed true with up false; on a
            // release frame, up true with the other two false.
            bool down = context.action.WasPressedThisFrame();
            bool pressed = context.action.IsPressed();
            bool up = context.action.WasReleasedThisFrame();
            // A side whose active flag is false is skipped and keeps its previous button state,
            // unlike the axis handlers, which always write both sides.
            if (this._left.active)
            {
                UpdateButton(button, down, pressed, up, this._left);
            }
            if (this._right.active)
            {
                UpdateButton(button, down, pressed, up, this._right);
            }
        }

        #endregion Boilerplate calling pattern

        #endregion Inputs
    }
}
