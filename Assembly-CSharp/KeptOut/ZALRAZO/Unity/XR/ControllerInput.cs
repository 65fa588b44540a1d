/*
 * Tracks one XR controller's button and axis input as per-frame event sets: down, up, pressed,
 * double and long press. Input sources report each button through ButtonMap, which keeps a
 * per-button hold count. PostUpdate then releases buttons that were held but not reported, turns
 * the five mapped axes into button events through AxisMap, and works out long presses from hold
 * timers. The down, pressed and up sets are emptied only by Clear, so Clear must run before each
 * frame's ButtonMap calls and PostUpdate must run after them. Each instance takes its pointerId
 * from a static counter.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using ZALRAZO.Unity.Scriptables;
using UnityEngine;
using ZALRAZO.XR.Core.Types;
using ZALRAZO.Unity.Interfaces;
using UnityEngine.EventSystems;
using ZALRAZO.Unity.XR.Swapping;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Implements IControllerInput and IActivable; the constructor gives each new instance the next
	/// value of the static pointerIdCounter.
	/// </summary>
	public class ControllerInput : IControllerInput, IActivable
    {
		private string _name;
		private int _pointerId;
		private IControllerInput _opposite;

        #region interface

        /// <summary>
        /// When false, ButtonMap drops non-cleaning reports and AxisMap reads values as zero, so
        /// held buttons are released through the garbage pass and held axes emit up.
        /// </summary>
        public bool active
        {
            get { return _active; }
            set { _active = value; }
        }

        public string name
        {
            get { return _name; }
        }

        public int pointerId
        {
            get { return _pointerId; }
        }

        public IControllerInput opposite { get { return _opposite; } set { _opposite = value; } }

        public Side side { get; private set; }

        /// <summary>
        /// The setters replace the set object itself, so from then on the controller reads and
        /// writes the set that was assigned.
        /// </summary>
        public ButtonSet buttonDouble { get { return _buttonDouble; } set { _buttonDouble = value; } }
        public ButtonSet buttonDown { get { return _buttonDown; } set { _buttonDown = value; } }
        public ButtonSet buttonUp { get { return _buttonUp; } set { _buttonUp = value; } }
        public ButtonSet buttonPressed { get { return _buttonPressed; } set { _buttonPressed = value; } }
        public ButtonSet buttonLongPress { get { return _buttonLongPress; } set { _buttonLongPress = value; } }

        public ButtonSet axisMaintained { get { return _axisMaintained; } set { _axisMaintained = value; } }


        /// Simulate the down state of a button.
        public void SimulateButtonDown(ButtonID buttonID)
        {
            // This goes straight into the set without touching _buttonCount or the timers, so no
            // matching up, double or long press follows; the entry stays until Clear.
            _buttonDown.Add(buttonID);
        }

        public void SimulateButtonUp(ButtonID buttonID)
        {
            _buttonUp.Add(buttonID);
        }

		public void SimulateButtonPressed(ButtonID buttonID)
		{
			_buttonPressed.Add (buttonID);
		}

		public void SimulateButtonLongPress(ButtonID buttonID)
		{
			// PostUpdate replaces _buttonLongPress, so a simulated long press lasts only until the
			// next PostUpdate.
			_buttonLongPress.Add (buttonID);
		}


		public float axisVertical
        {
            get { return _axisVertical; }
            set { _axisVertical = value; }
        }

        public float axisHorizontal
        {
            get { return _axisHorizontal; }
            set { _axisHorizontal = value; }
        }

        public float axisTrigger
        {
            get { return _axisTrigger; }
            set { _axisTrigger = value; }
        }

		public float axisGrip
		{
			get { return _axisGrip; }
			set { _axisGrip = value; }
		}

        public float padHorizontal
        {
            get { return _padHorizontal; }
            set { _padHorizontal = value; }
        }

        public float padVertical
        {
            get { return _padVertical; }
            set { _padVertical = value; }
        }

        /// <summary>
        /// Recomputed once per PostUpdate from the raw horizontal and vertical axes and from
        /// whether AxisSwitch is in the pressed set.
        /// </summary>
        public Info axisSwapResult
        {
            get { return _axisSwapResult; }
        }

        public bool padAltEnabled
        {
            get { return _padAltEnabled; }
            set { _padAltEnabled = value; }
        }

        public bool lockedPadAltSwitch
        {
            get { return _lockedPadAltSwitch; }
            set { _lockedPadAltSwitch = value; }
        }

        public ButtonID overlayButton
        {
            get { return _overlayButton; }
            set { _overlayButton = value; }
        }

		public int joystickID {
			get { return _joystickID; }
			set { _joystickID = value; }
		}

        public bool lockedButton
        {
            get { return _lockedButton; }
            set { _lockedButton = value; }
        }

        public bool lockedAxis
        {
            get { return _lockedAxis; }
            set
            {
                // Locking sets the horizontal, vertical, trigger and both pad fields to zero at
                // once; while locked, AxisMap also forces zero, so maintained axis buttons emit up
                // on the next PostUpdate.
                _lockedAxis = value;
                if (_lockedAxis)
                {
                    _axisHorizontal = 0;
                    _axisVertical = 0;
                    _axisTrigger = 0;
                    _padHorizontal = 0;
                    _padVertical = 0;
                }
            }
        }
        #endregion

        private bool _active = true;
		/// <summary>
		/// Seconds, measured with Time.timeSinceLevelLoad, that a button must stay held before it
		/// counts as a long press; the comparison is strictly greater.
		/// </summary>
		public float longPressTime = 1.0f;
		/// <summary>
		/// Largest gap in seconds between two downs of one button that still counts as a double
		/// down.
		/// </summary>
		public float doubleDownTime = 0.5f;

        #region Button events
        /// <summary>
        /// Outstanding downs per button, so several sources mapped to one ButtonID give one down
        /// (count 0→1) and one up (1→0); for example, two sources down gives 2, and one release
        /// leaves 1 with no up.
        /// </summary>
        private Dictionary<ButtonID, int> _buttonCount = new Dictionary<ButtonID, int>(); //Button pressed and button down are true for DOWN.
        private ButtonSet _buttonDouble = new ButtonSet();
        private ButtonSet _buttonDown = new ButtonSet();
        private ButtonSet _buttonUp = new ButtonSet();
        private ButtonSet _buttonPressed = new ButtonSet();
        private ButtonSet _buttonLongPress = new ButtonSet();
        /// <summary>
        /// Double buffer: long presses found in one PostUpdate are reported by the next one.
        /// </summary>
        private ButtonSet _buttonLongPressNm1 = new ButtonSet();   // Last frame _buttonLongPress

        private ButtonSet _axisMaintained = new ButtonSet();

        /// <summary>
        /// Time of the last unpaired down of each button; it is removed once a double is found, so
        /// a third down starts a new pair.
        /// </summary>
        private ButtonTimer _buttonDoubleDownTime = new ButtonTimer();
        /// <summary>
        /// Time each held button went down; PostUpdate ages these entries into long presses.
        /// </summary>
        private ButtonTimer _buttonTimer = new ButtonTimer();
        /// <summary>
        /// Buttons with a positive count that got no pressed report this frame; CleanGarbage
        /// releases them.
        /// </summary>
        private ButtonSet _buttonGarbage = new ButtonSet();
        private float _axisHorizontal;
        private float _axisVertical;
        private float _axisTrigger;
        private float _axisGrip;
        private float _padHorizontal;
        private float _padVertical;

		private int _joystickID = 1;
		#endregion

        public ControllerInput(string name, Side side, ControllerInputHapticEvent OnHapticFeedback)
        {
            _name = name;
            this.side = side;
            this.OnHapticFeedback = OnHapticFeedback;
            _axisSwap = new Swapper();
            _pointerId = pointerIdCounter;
            pointerIdCounter++;

            // Every ButtonID starts at zero so the indexer in ButtonMap finds each key; the int
            // cast assumes ButtonID values fit an int.
            foreach (int i in Enum.GetValues(typeof(ButtonID)))
                _buttonCount.Add((ButtonID)i, 0);
        }



        /// <summary>
        /// Leaves double, long press, counts and timers alone: doubles end on up and long presses
        /// are rebuilt in PostUpdate.
        /// </summary>
        public void Clear()
        {
            _buttonDown.Clear();
            _buttonPressed.Clear();
            _buttonUp.Clear();
        }

        private Swapper _axisSwap;
        private Info _axisSwapResult;
        public delegate void ControllerInputEvent(ControllerInput sender);
        // OnHapticFeedback
        public delegate void ControllerInputHapticEvent(ControllerInput sender, float durationSeconds, float amplitude);
        ControllerInputHapticEvent OnHapticFeedback;
        private bool _padAltEnabled = false;
        private bool _lockedPadAltSwitch = false;
        private ButtonID _overlayButton;
        private bool _lockedButton;
        private bool _lockedAxis;

        /// <summary>
        /// A null delegate does nothing; an exception thrown by a subscriber is logged and not
        /// passed on to the caller.
        /// </summary>
        public void HapticFeedback(float durationSeconds, float amplitude)
        {
            try
            {
                OnHapticFeedback?.Invoke(this, durationSeconds, amplitude);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void HapticFeedback()
        {
            try
            {
                // Default pulse of 0.2 seconds at amplitude 0.5.
                OnHapticFeedback?.Invoke(this, 0.2f, 0.5f);
            } catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Calls are compiled out unless DEBUG_INPUT is defined where they are called, and then
        /// their arguments are not evaluated either.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_INPUT")]
        static public void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_INPUT")]
        static public void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        static ZALRAZO.Utils.Log.ILogger _logger;
        static public ZALRAZO.Utils.Log.ILogger logger
        {
            get
            {
                // If no ILogging is registered, _logger stays null and the lookup runs again on
                // the next access.
                if (_logger == null)
                {
                    var logger = Implementator.Get<ILogging>();
                    if (logger != null)
                    {
                        _logger = logger.Get("UnityLogger", "INPUT");
                    }
                }
                return _logger;
            }
        }

        #region Button maps
        [NonSerialized]
        static private int _pointerIdCounter;

        static public int pointerIdCounter
        {
            get { return _pointerIdCounter; }
            private set { _pointerIdCounter = value; }
        }

        /// <summary>
        /// The next instance gets pointerId 0; existing instances keep their ids, so ids can
        /// repeat.
        /// </summary>
        static public void ClearPointerCounter()
        {
            pointerIdCounter = 0;
        }

        /// <summary>
        /// Runs on every down report, even when the count was already above zero. Example with
        /// doubleDownTime 0.5: down at 10.0 is stored; down at 10.3 (gap 0.3) adds a double and
        /// drops the entry; a second down at 10.7 instead (gap 0.7) only restamps the time.
        /// </summary>
        private void AddButtonDouble(ButtonID buttonID)
        {
			if (_buttonDoubleDownTime.ContainsKey(buttonID)) {
                if (Time.timeSinceLevelLoad - _buttonDoubleDownTime[buttonID] < doubleDownTime)
                {
                    _buttonDouble.Add(buttonID);
                    _buttonDoubleDownTime.Remove(buttonID);
                }
                else
                {
                    _buttonDoubleDownTime[buttonID] = Time.timeSinceLevelLoad;
                }
			}
			else {
				_buttonDoubleDownTime.Add(buttonID, Time.timeSinceLevelLoad);
			}
        }

        /// <summary>
        /// Runs on every up that lowers the count, so a double stays in _buttonDouble while the
        /// button is held, unlike down, which lasts one frame.
        /// </summary>
        private void RemoveButtonDouble(ButtonID buttonID)
        {
            if (_buttonDouble.Contains(buttonID))
            {
                _buttonDouble.Remove(buttonID);
            }
        }

        private void AddButtonTimer(ButtonID buttonID)
        {
			if (_buttonTimer.ContainsKey(buttonID)) {
                _buttonDoubleDownTime[buttonID] = Time.timeSinceLevelLoad;
			}
			else {
				_buttonTimer.Add(buttonID, Time.timeSinceLevelLoad);
			}
        }

   
        /// <summary>
        /// Each entry gets a forced up with cleaning set, which bypasses active and the lock and is
        /// never re-added to the garbage. On this path ButtonMap changes nothing in _buttonGarbage,
        /// so the set is emptied after the loop. A count of 2 needs two passes to reach up.
        /// </summary>
        private void CleanGarbage()
        {
            if (_buttonGarbage.Count > 0)
            {
                foreach (ButtonID key in _buttonGarbage)
                {
                    ButtonMap(key, false, false, true, true);
                }
                _buttonGarbage.Clear();
            }
        }

        /// <summary>
        /// Each source is expected to report down on the press frame, pressed on every frame it is
        /// held, and up on release. A held source that stops sending pressed is released by the
        /// next CleanGarbage.
        /// </summary>
        public void ButtonMap(ButtonID buttonID, bool isDown, bool isPressed, bool isUp, bool cleaning = false)
        {
			if (buttonID != ButtonID.None)
			{
				if (!cleaning)
				{
                    // Turning the report into a no-op leaves the count positive with no pressed
                    // entry, so the check at the end marks the button as garbage and it is
                    // released.
                    if (!active || lockedButton)
                    {
                        isDown = false;
                        isPressed = false;
                        isUp = false;
                    }
				}

				if (isDown)
				{
					_buttonCount[buttonID]++;
					// Down and the hold timer start only when the first outstanding down arrives.
					if (_buttonCount[buttonID] == 1)
					{
						_buttonDown.Add(buttonID);
						_buttonTimer.Add(buttonID, Time.timeSinceLevelLoad);
					}
                    AddButtonDouble(buttonID);
				}

				if (isPressed)
				{
					// A pressed report with no outstanding down is ignored. A valid one clears any
					// garbage mark, because it shows the button is still held this frame.
					if (_buttonCount[buttonID] > 0) _buttonPressed.Add(buttonID);
					if (_buttonGarbage.Contains(buttonID)) _buttonGarbage.Remove(buttonID);
				}

				// An up with a zero count is ignored, so a stray up emits nothing and the count
				// never goes negative.
				if (isUp && _buttonCount[buttonID] > 0)
				{
					_buttonCount[buttonID]--;
					if (_buttonCount[buttonID] == 0)
					{
						_buttonUp.Add(buttonID);
						_buttonTimer.Remove(buttonID);
					}
                    RemoveButtonDouble(buttonID);
				}

				// The check uses this frame's pressed set, so a later pressed call in the same
				// frame clears the mark again.
				if (!cleaning && _buttonCount[buttonID] > 0 && !_buttonPressed.Contains(buttonID) && !_buttonGarbage.Contains(buttonID))
				{
					_buttonGarbage.Add(buttonID);
				}
			}
        }

        /// <summary>
        /// Treats an axis as a button once its magnitude passes 0.2 in either direction. Both
        /// comparisons are strict: 0.5 gives down, 0.2 keeps the state, 0.1 gives up. Pressed is
        /// added only on the crossing frame; the held state lives in _axisMaintained.
        /// </summary>
        public void AxisMap(float value, ButtonID buttonID)
        {
			if (buttonID != ButtonID.None)
			{
                if (!active || lockedAxis)
                {
                    // Forcing zero makes every maintained axis emit up, the same way garbage
                    // releases buttons.
                    value = 0;
                }
                float th = 0.2f;

				if (!_axisMaintained.Contains (buttonID) && Mathf.Abs (value) > th) {
					_axisMaintained.Add (buttonID);
					_buttonDown.Add (buttonID);
					_buttonPressed.Add (buttonID);
					_buttonTimer.Add (buttonID, Time.timeSinceLevelLoad);
                    AddButtonDouble(buttonID);
				}
				else if (_axisMaintained.Contains (buttonID) && Mathf.Abs (value) < th) {
					_axisMaintained.Remove (buttonID);
					_buttonUp.Add (buttonID);
					_buttonTimer.Remove (buttonID);
                    RemoveButtonDouble(buttonID);
				}
			}
        }

        #endregion

        #region Debug Input
        /// <summary>
        /// Serializable snapshot of a controller's state for inspection; Update copies the current
        /// values and asks each ButtonDebug to refresh.
        /// </summary>
        [Serializable]
        public class InputDebug
        {
            public bool enabled = false;
            public int pointerId = 0;
            public bool lockedButton = false;
            public bool lockedAxis = false;
            public float axisHorizontal = 0;
            public float axisVertical = 0;
            public float axisTrigger = 0;
            public float axisGrip = 0;
            public float padHorizontal = 0;
            public float padVertical = 0;

            public ButtonID overlayButton;
            public bool lockedPadAltSwitch = false;
            public bool padAltEnabled = false;

            public ButtonDebug action = new ButtonDebug(ButtonID.Action);
            public ButtonDebug release = new ButtonDebug(ButtonID.Release);
            public ButtonDebug restartModifier1 = new ButtonDebug(ButtonID.Modifier1);
            public ButtonDebug restartModifier2 = new ButtonDebug(ButtonID.Modifier2);
            public ButtonDebug calibration = new ButtonDebug(ButtonID.Calibration);
            public ButtonDebug teleport = new ButtonDebug(ButtonID.Teleport);
            public ButtonDebug @switch = new ButtonDebug(ButtonID.Switch);
            public ButtonDebug a = new ButtonDebug(ButtonID.A);
            public ButtonDebug b = new ButtonDebug(ButtonID.B);
            public ButtonDebug x = new ButtonDebug(ButtonID.X);
            public ButtonDebug y = new ButtonDebug(ButtonID.Y);
            public ButtonDebug start = new ButtonDebug(ButtonID.Start);
            public ButtonDebug exit = new ButtonDebug(ButtonID.Exit);

            public void Update(ControllerInput controllerInput)
            {
                pointerId = controllerInput.pointerId;
                lockedButton = controllerInput.lockedButton;
                lockedAxis = controllerInput.lockedAxis;
                axisHorizontal = controllerInput.axisHorizontal;
                axisVertical = controllerInput.axisVertical;
                axisTrigger = controllerInput.axisTrigger;
                axisGrip = controllerInput.axisGrip;

                padHorizontal = controllerInput.padHorizontal;
                padVertical = controllerInput.padVertical;
                overlayButton = controllerInput.overlayButton;
                lockedPadAltSwitch = controllerInput.lockedPadAltSwitch;
                padAltEnabled = controllerInput.padAltEnabled;

                action.Update(controllerInput);
                release.Update(controllerInput);
                restartModifier1.Update(controllerInput);
                restartModifier2.Update(controllerInput);
                calibration.Update(controllerInput);
                teleport.Update(controllerInput);
                @switch.Update(controllerInput);
                a.Update(controllerInput);
                b.Update(controllerInput);
                x.Update(controllerInput);
                y.Update(controllerInput);
                start.Update(controllerInput);
                exit.Update(controllerInput);
            }
        }

        [Serializable]
        public class ButtonDebug
        {
            ButtonID buttonID;
            public bool doubleDown;
            public bool down;
            public bool up;
            public bool pressed;
            public bool longPress;
            public ButtonDebug(ButtonID buttonID)
            {
                this.buttonID = buttonID;
            }

            /// <summary>
            /// Reads this button's membership in the five event sets as they are at call time.
            /// </summary>
            public void Update(ControllerInput controllerInput)
            {
                doubleDown = controllerInput.buttonDouble.Contains(buttonID);
                down = controllerInput.buttonDown.Contains(buttonID);
                up = controllerInput.buttonUp.Contains(buttonID);
                pressed = controllerInput.buttonPressed.Contains(buttonID);
                longPress = controllerInput.buttonLongPress.Contains(buttonID);
            }
        }

        #endregion

        #region replay
        /// <summary>
        /// Snapshot of one frame's five event sets for replay.
        /// </summary>
        public class FrameData
        {
            public ButtonSet buttonDouble = new ButtonSet();
            public ButtonSet buttonDown = new ButtonSet();
            public ButtonSet buttonUp = new ButtonSet();
            public ButtonSet buttonPressed = new ButtonSet();
            public ButtonSet buttonLongPress = new ButtonSet();

            /// <summary>
            /// Compares set contents, so the order of items does not matter; anything that is not a
            /// FrameData, null included, is unequal, and the chain stops at the first set that
            /// differs.
            /// </summary>
            public override bool Equals(object obj)
            {
                bool equal = obj is FrameData;
                if (equal)
                {
                    if (!(this.buttonDouble.SetEquals((obj as FrameData).buttonDouble))) equal = false;
                    else if (!(this.buttonDown.SetEquals((obj as FrameData).buttonDown))) equal = false;
                    else if (!(this.buttonUp.SetEquals((obj as FrameData).buttonUp))) equal = false;
                    else if (!(this.buttonPressed.SetEquals((obj as FrameData).buttonPressed))) equal = false;
                    else if (!(this.buttonLongPress.SetEquals((obj as FrameData).buttonLongPress))) equal = false;
                }
                return equal;
            }

            /// <summary>
            /// Starts from 13*7 and folds in each set's hash times 7; unchecked lets overflow wrap
            /// instead of throwing.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    return (((((13 * 7) + this.buttonDouble.GetHashCode()) * 7 + this.buttonDown.GetHashCode()) * 7 + this.buttonUp.GetHashCode()) * 7 + this.buttonPressed.GetHashCode()) * 7 + this.buttonLongPress.GetHashCode();
                }
            }

            public override string ToString()
            {
                string buttonDoubleStr = ReplayManager.instance.serializer.SerializeAsString(this.buttonDouble);
                string buttonDownStr = ReplayManager.instance.serializer.SerializeAsString(this.buttonDown);
                string buttonPressedStr = ReplayManager.instance.serializer.SerializeAsString(this.buttonPressed);
                string buttonUpStr = ReplayManager.instance.serializer.SerializeAsString(this.buttonUp);
                string buttonLongPressStr = ReplayManager.instance.serializer.SerializeAsString(this.buttonLongPress);
                // The output order is down, pressed, up, double, long press, which differs from
                // the field order.
                return $"{ReplayManager.prefix} Buttons: {buttonDownStr} {buttonPressedStr} {buttonUpStr} {buttonDoubleStr} {buttonLongPressStr}";
            }
        }
        #endregion Replay

        #region Methods
        public void PreUpdate()
        {

        }

        /// <summary>
        /// CleanGarbage runs first, so buttons released this frame drop their timers before the
        /// long-press scan and cannot turn into long presses. The swapper reads the pressed set as
        /// the ButtonMap calls of this frame left it.
        /// </summary>
        public void PostUpdate()
        {
            CleanGarbage();
            _axisSwapResult = _axisSwap.Update(_axisHorizontal, _axisVertical, buttonPressed.Contains(ButtonID.AxisSwitch));
            AxisMap(axisHorizontal, ButtonID.AxisHorizontal);
            AxisMap(axisVertical, ButtonID.AxisVertical);
            AxisMap(axisTrigger, ButtonID.AxisTrigger);
            AxisMap(padHorizontal, ButtonID.PadHorizontal);
            AxisMap(padVertical, ButtonID.PadVertical);

            // The public long-press set object is replaced each call, so a reference taken earlier
            // no longer sees updates. Example with longPressTime 1.0: a button down at 5.0 is
            // found at a PostUpdate after 6.0 and is reported from the following PostUpdate on,
            // once per frame while it stays held.
            _buttonLongPress = _buttonLongPressNm1;
            _buttonLongPressNm1 = new ButtonSet();
            //  LongPress: created from informatio of this frame, but reported next frame. 
            float now = Time.timeSinceLevelLoad;
            foreach (KeyValuePair<ButtonID, float> keyValuePair in _buttonTimer)
            {
                if ((now - keyValuePair.Value) > longPressTime)
                    _buttonLongPressNm1.Add(keyValuePair.Key);
            }
        }

		#endregion
	}
}
