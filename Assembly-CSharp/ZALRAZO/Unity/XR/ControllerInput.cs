using ZALRAZO.Core.Unity.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Mappings for the input and output of game data from an XR input device, to and from
    /// native Unity XR Input systems and other classes.
    /// </summary>
    public class ControllerInput : IControllerInput, IActivable
    {
        public delegate void ControllerInputEvent(ControllerInput sender);
        /// <summary>
        /// Method signature to execute (or 'invoke') when haptic feedback is to be given.
        /// ie 'Shake your sticks'
        /// </summary>
        public delegate void ControllerInputHapticEvent(IControllerInput sender, float durationSeconds, float amplitude, float frequency);

        /// <summary>
        /// Only the ButtonIDs added in the constructor exist. Queries for any other ID find nothing
        /// and return false or 0.
        /// </summary>
        private readonly Dictionary<ButtonID, XRInputActionBool> _buttons;
        private readonly Dictionary<ButtonID, XRInputActionFloat> _axis;
        private readonly Swapping.Swapper _axisSwap;
        /// <summary>
        /// This field is never assigned in the code shown. axisSwapResult returns its default value
        /// until something sets it.
        /// </summary>
        private Swapping.Info _axisSwapResult;
        private bool _lockedAxis;

        /// <summary>
        /// The name of this ControllerInput, expected to be either 'left' or 'right' in conjunction with their Side.
        /// </summary>
        public String name { get; }
        /// <summary>
        /// Active or passive state, allows true/false for the parsing of information from this ControllerInput and
        /// the provision to other internal classes.
        /// </summary>
        public bool active { get; set; } = true;
        /// <summary>
        /// The way this controller interacts with input from native Unity to game.
        /// 
        /// Keep this value unique to others connected and calculating simultaneously.
        /// 
        /// Excpect this to match with _whatever Player Two Is.
        /// Otherwise, basically no hardware _should_ have issue.
        /// </summary>
        public int joystickID { get; set; } = 1;
        /// <summary>
        /// True ID for the pointer in playing space currently associated with this controller/user
        /// </summary>
        public int pointerId { get; }
        /// <summary>
        /// Handler for the game reading primary/alternate swap
        /// 
        /// Where true hypothetically = axis_1
        /// Not yet used for anything more or less advanced
        /// </summary>
        public bool padAltEnabled { get; set; }
        /// <summary>
        /// Handler for the layout to set frozen swapping
        /// </summary>
        public bool lockedPadAltSwitch { get; set; }
        /// <summary>
        /// The currently selected button that manipulates overlay for _this_ user.
        /// </summary>
        public ButtonID overlayButton { get; set; }
        /// <summary>
        /// Marks overlayButton as fixed for this user. Nothing in this class enforces that.
        /// </summary>
        public bool lockedButton { get; set; }
        /// <summary>
        /// The opposing side as an input controller.
        /// 
        /// Again, keep this to 'other player' for sanity.
        /// </summary>
        public IControllerInput opposite { get; set; }
        /// <summary>
        /// Autocalc this from side for compare usage!!
        /// </summary>
        public Side side { get; private set; }
        /// <summary>
        /// Toggle whether to 'lock' this controller state to 'nothing is happening'.
        /// 
        /// If a user steps away, you don't want to keep processing their input as their hands are floating in the air.
        /// Also can be used for lessons or other times of interest for restricting io.
        /// </summary>
        public bool lockedAxis
        {
            get
            {
                return this._lockedAxis;
            }
            // Setting true clears every button to not down, not pressed, not up, and every axis to
            // 0. Setting false does not restore the previous values; they stay cleared until new
            // input arrives.
            set
            {
                this._lockedAxis = value;
                if (this._lockedAxis)
                {
                    foreach (KeyValuePair<ButtonID, XRInputActionBool> each in this._buttons)
                    {
                        each.Value.UpdateValue(false, false, false);
                    }

                    foreach (KeyValuePair<ButtonID, XRInputActionFloat> each in this._axis)
                    {
                        each.Value.UpdateValue(0f);
                    }
                }
            }
        }

        #region Button / Axis BECS pattern

        /// <summary>
        /// Returns null for an ID that is not in the dictionary. Callers use ?. or a null check, so
        /// unknown IDs are ignored.
        /// </summary>
        internal XRInputActionBool GetButton(ButtonID buttonID)
        {
            _buttons.TryGetValue(buttonID, out XRInputActionBool button);
            return button;
        }
        /// <summary>
        /// Query & update press transients for any caller attached to this relationship who has access
        /// (you shouldn't) to your pendants!
        /// 
        /// If you're across legacy, hopefully you have direct access to this instance of this class already,
        /// and the pipeline of info through external setters is minimal (from the horses mouth... if that horse had arms).
        /// </summary>
        /// <param name="buttonID">The ID of the relationship used to associate a native Unity input map to the game's input map.</param>
        /// <param name="isDown">What: BECS</param>
        /// <param name="isPressed">What: BECS</param>
        /// <param name="isUp">What: BECS</param>
        public void UpdateButtonValues(ButtonID buttonID, bool isDown, bool isPressed, bool isUp)
        {
            // Unknown button IDs are dropped silently, because GetButton returns null for them.
            this.GetButton(buttonID)?.UpdateValue(isDown, isPressed, isUp);
        }

        internal XRInputActionFloat GetFloat(ButtonID buttonID)
        {
            _axis.TryGetValue(buttonID, out XRInputActionFloat axis);
            return axis;
        }
        /// <summary>
        /// Updates any associated direction-of-travel states with the input.
        /// 
        /// This is not simulating any sort of native change of rotation from device mount to mount,
        /// merely translating the values from left to right.
        /// </summary>
        /// <param name="buttonID">The ID of the relationship used to associate a native Unity input map to the game's input map.</param>
        /// <param name="value">What: BECS</param>
        public void UpdateAxisValue(ButtonID buttonID, float value)
        {
            // Unknown axis IDs are dropped silently. For example, Axis_Trigger exists, but an ID
            // that is not in _axis does nothing.
            this.GetFloat(buttonID)?.UpdateValue(value);
        }

        /// <summary>
        /// Query Are You Down Button Are You?
        /// </summary>
        /// <param name="buttonID">The ID of the relationship used to associate a native Unity input map to the game's input map.</param>
        /// <returns>The state depict as current for the query on 'is this button pressed?', plus modifiers!</returns>
        public bool IsButtonDown(ButtonID buttonID)
        {
            XRInputActionBool button = GetButton(buttonID);
            // An unmapped ID reads as not down instead of throwing.
            return button != null && button.isDown;
        }
        /// <summary>
        /// Query Are You Holding Me Tightly?
        /// </summary>
        /// <param name="buttonID">The ID of the relationship used to associate a native Unity input map to the game's input map.</param>
        /// <returns>The state depict as current for the query on 'is this button pressed?', plus modifiers!</returns>
        public bool IsButtonPressed(ButtonID buttonID)
        {
            XRInputActionBool button = GetButton(buttonID);
            return button != null && button.isPressed;
        }
        /// <summary>
        /// Querry If you Let Me Btn Be You
        /// </summary>
        /// <param name="buttonID">The ID of the relationship used to associate a native Unity input map to the game's input map.</param>
        /// <returns>The state depict as current for the query on 'is this button pressed?', plus modifiers!</returns>
        public bool IsButtonUp(ButtonID buttonID)
        {
            XRInputActionBool button = GetButton(buttonID);
            return button != null && button.isUp;
        }

        public float GetAxisValue(ButtonID buttonID)
        {
            XRInputActionFloat axis = GetFloat(buttonID);
            // An unmapped axis reads as 0.
            return ((axis != null) ? axis.value : 0f);
        }
        /// <summary>
        /// Merely provides some direction to the difference between up and down inputs.
        /// This is a static layout interpretted from the inputs already recieved and should
        /// not be used to convert up to down.
        /// </summary>
        public float axisVertical
        {
            get
            {
                // Reads the left stick, which OnMove fills with the move vector.
                XRInputActionFloat axis = GetFloat(ButtonID.Axis_LeftStick_Vertical);
                return ((axis != null) ? axis.value : 0f);
            }
        }

        /// <summary>
        /// Merely provides some direction to the difference between left and right inputs.
        /// This is a static layout interpretted from the inputs already recieved and should
        /// not be used to convert left to right.
        /// </summary>
        public float axisHorizontal
        {
            get
            {
                XRInputActionFloat axis = GetFloat(ButtonID.Axis_LeftStick_Hroizontal);
                return ((axis != null) ? axis.value : 0f);
            }
        }

        /// <summary>
        /// Merely queries for the value of the axisTrigger input.
        /// Structured 0f -> 1f, but higher granularity than GetButton queries.
        /// 
        /// Is your button half-pressed? quarter-press?
        /// </summary>
        public float axisTrigger
        {
            get
            {
                XRInputActionFloat axis = GetFloat(ButtonID.Axis_Trigger);
                return ((axis != null) ? axis.value : 0f);
            }
        }

        public float axisGrip
        {
            get
            {
                XRInputActionFloat axis = GetFloat(ButtonID.Axis_Grip);
                return ((axis != null) ? axis.value : 0f);
            }
        }

        /// <summary>
        /// Merely provides some direction to the difference between left and right inputs.
        /// This is a static layout interpretted from the inputs already recieved and should
        /// not be used to convert left to right.
        /// </summary>
        public float padHorizontal
        {
            get
            {
                // The pad properties read the right stick axes, which OnRotate fills with the
                // rotate vector.
                XRInputActionFloat axis = GetFloat(ButtonID.Axis_RightStick_Hroizontal);
                return ((axis != null) ? axis.value : 0f);
            }
        }

        /// <summary>
        /// Merely provides some direction to the difference between up and down inputs.
        /// This is a static layout interpretted from the inputs already recieved and should
        /// not be used to convert up to down.
        /// </summary>
        public float padVertical
        {
            get
            {
                XRInputActionFloat axis = GetFloat(ButtonID.Axis_RightStick_Vertical);
                return ((axis != null) ? axis.value : 0f);
            }
        }

        /// <summary>
        /// Get the result of swap processing for the axis.
        /// 
        /// READONLY
        /// </summary>
        public Swapping.Info axisSwapResult
        {
            get
            {
                return this._axisSwapResult;
            }
        }

        #endregion Button / Axis BECS pattern

        #region Static access

        /// <summary>
        /// The counter is shared by all instances and only ever increments, apart from
        /// ClearPointerCounter.
        /// </summary>
        private static int _pointerIdCounter;

        /// <summary>
        /// 32-bit integer for how many of these instances exist to unique peerids by.
        /// Starts at zero.
        /// </summary>
        public static int pointerIdCounter
        {
            get
            {
                return _pointerIdCounter;
            }
            private set
            {
                _pointerIdCounter = value;
            }
        }

        /// <summary>
        /// Recall input count for peer-ids back to ground 0
        /// </summary>
        public static void ClearPointerCounter()
        {
            // After a reset, the next controller created gets id 0 again. Any controller that
            // still exists may then share an id with a new one.
            pointerIdCounter = 0;
        }

        #endregion Static access

        #region Event registration
        public event ControllerInputHapticEvent OnHapticFeedback;
        #endregion Event registration

        /// <summary>
        /// Basic issuer of haptic feedback through the interface created as a library access point.
        /// </summary>
        public void HapticFeedback(float durationSeconds, float amplitude, float frequency = 0f)
        {
            // A subscriber that throws is logged instead of propagated, so haptics cannot break
            // the caller.
            try
            {
                OnHapticFeedback?.Invoke(this, durationSeconds, amplitude, frequency);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Production value for haptic feedback that's not going to intentionally fail the device nor queue it for 3+ mins.
        /// </summary>
        public void HapticFeedback()
        {
            try
            {
                // The fixed pulse is 0.5 seconds at full amplitude with frequency 0.
                OnHapticFeedback?.Invoke(this, 0.5f, 1f, 0f);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public ControllerInput(String name, Side side)
        {
            this.name = name;
            this.side = side;

            // This set fixes which buttons this controller can track. Any button used by
            // ProcessEvent must appear here, or its updates are lost.
            _buttons = new Dictionary<ButtonID, XRInputActionBool>
            {
                { ButtonID.Action_A, new XRInputActionBool(ButtonID.Action_A.ToString()) },
                { ButtonID.Action_B, new XRInputActionBool(ButtonID.Action_B.ToString()) },
                { ButtonID.Joystick_Click, new XRInputActionBool(ButtonID.Joystick_Click.ToString()) },
                { ButtonID.Action_SecondaryA, new XRInputActionBool(ButtonID.Action_SecondaryA.ToString()) },
                { ButtonID.Action_SecondaryB, new XRInputActionBool(ButtonID.Action_SecondaryB.ToString()) },
                { ButtonID.Action_Forward, new XRInputActionBool(ButtonID.Action_Forward.ToString()) },
                { ButtonID.Action_Back, new XRInputActionBool(ButtonID.Action_Back.ToString()) },
                { ButtonID.Action_EscapeOptions, new XRInputActionBool(ButtonID.Action_EscapeOptions.ToString()) },
                { ButtonID.Stick_LeftAlt, new XRInputActionBool(ButtonID.Stick_LeftAlt.ToString()) },
                { ButtonID.Stick_RightAlt, new XRInputActionBool(ButtonID.Stick_RightAlt.ToString()) },
                { ButtonID.Misc_ThirdPerson, new XRInputActionBool(ButtonID.Misc_ThirdPerson.ToString()) },
                { ButtonID.Misc_ScrollNext, new XRInputActionBool(ButtonID.Misc_ScrollNext.ToString()) }
            };
            // Scroll is kept as an axis, Misc_ScrollDelta, not a button. Misc_ScrollNext is the
            // separate button entry.
            _axis = new Dictionary<ButtonID, XRInputActionFloat>
            {
                { ButtonID.Axis_LeftStick_Hroizontal, new XRInputActionFloat(ButtonID.Axis_LeftStick_Hroizontal.ToString()) },
                { ButtonID.Axis_LeftStick_Vertical, new XRInputActionFloat(ButtonID.Axis_LeftStick_Vertical.ToString()) },
                { ButtonID.Axis_RightStick_Hroizontal, new XRInputActionFloat(ButtonID.Axis_RightStick_Hroizontal.ToString()) },
                { ButtonID.Axis_RightStick_Vertical, new XRInputActionFloat(ButtonID.Axis_RightStick_Vertical.ToString()) },
                { ButtonID.Axis_Trigger, new XRInputActionFloat(ButtonID.Axis_Trigger.ToString()) },
                { ButtonID.Axis_Grip, new XRInputActionFloat(ButtonID.Axis_Grip.ToString()) },
                { ButtonID.Misc_ScrollDelta, new XRInputActionFloat(ButtonID.Misc_ScrollDelta.ToString()) }
            };
            _axisSwap = new Swapping.Swapper();

            // Each instance takes the current counter value and then advances it. For example, the
            // first three controllers get 0, 1 and 2.
            this.pointerId = pointerIdCounter;
            pointerIdCounter++;
        }
    }
}
