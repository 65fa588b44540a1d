/*
 * Turns raw input from keyboard and mouse, Unity joysticks, a SteamVR wrapper, a touch screen and
 * Unity XR devices into two per-hand ControllerInput objects, choosing the source and button
 * layout from the Mapping value. OnEnable creates both controllers and finds the devices and
 * wrappers, so it must run before any update. While not replaying, ReplayPreUpdate clears both
 * controllers each frame, fills their axes and button sets through the Apply*Mapping helpers, then
 * calls PostUpdate on each. While replaying, LoadData and ReplayUpdateReplaying put recorded
 * button sets back into the same controllers, and SaveData records them. ReplayUpdate then runs
 * DoUpdate on whichever sets are present, watching held button combinations that open the exit
 * popup or restart the application.
 */
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.EventSystems;
using System.Collections.Generic;

using ZALRAZO.Unity;
using ZALRAZO.Unity.Interfaces;
using ZALRAZO.XR.Interfaces;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.Input;
using ZALRAZO.Unity.Utils;
using VRSteam = ZALRAZO.Unity.VRSteam;
using UnityEngineUI = UnityEngine.UI;

using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;




namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Replayable per-hand input source. The same two ControllerInput objects are filled live or
	/// from recorded frames, so code that reads right and left does not need to know whether a
	/// replay is running.
	/// </summary>
	public class UserInput : ReplayableBase, IUserInput
	{

		public override ReplayManager.OrderingLevel orderingLevel
		{
			// Every instance reports the Ordered level to the replay manager.
			get { return ReplayManager.OrderingLevel.Ordered; }
		}

		public override void GenerateReplayId()
		{
			// The id is a constant, so every instance of this component gets the same replay id.
			ApplyNewReplayId("_0000__user-input");
		}

		/// <summary>
		/// Pairs a Unity XR InputDevice with per-button edge state. The XR feature API only returns
		/// the current value, so ApplyXRMapping and ApplyXRMappingFromAxis keep the previous value
		/// here to derive down and up edges.
		/// </summary>
		class XRController
		{
			public InputDevice device;
			/// <summary>
			/// A default InputDevice, held before any matching device connects, is not valid. The
			/// XR mapping helpers then skip polling and send the last stored state again.
			/// </summary>
			public bool isValid	{get{return device.isValid;}}
			/// <summary>
			/// Keyed by ButtonID. Entries are created the first time a button is mapped and then
			/// reused every frame.
			/// </summary>
			public Dictionary<ButtonID, StateValue> pressedStates = new Dictionary<ButtonID, StateValue>(10);

			/// <summary>
			/// isDown and isUp are one-frame edges. isPressed is the level from the latest valid
			/// poll, and the next poll compares against it.
			/// </summary>
			public class StateValue
			{
				public bool isDown {get; set;}
				public bool isUp {get; set;}
				public bool isPressed {get; set;}
			}
		}

		/// <summary>
		/// DoUpdate keeps this state in locals, recomputed each frame. Waiting means the
		/// combination is not held, Active means it is held but for no longer than modifierTime,
		/// and Execute means it has been held longer than that.
		/// </summary>
		public enum ModifierState
		{
			Waiting,
			Active,
			Execute
		}

		#region Interface
		/// <summary>
		/// psmove is only created by the OCULUS_TOUCH mapping. steamVR and touchScreen come from
		/// GetComponent in OnEnable. Any of the three can therefore be null.
		/// </summary>
		public ZALRAZO.Unity.IPSMove_Wrapper psmove_Wrapper{ get { return psmove; }  }
		public ZALRAZO.Unity.ISteamVR_Wrapper steamVR_Wrapper{ get { return steamVR; }  }
		public ZALRAZO.Unity.ITouchScreen_Wrapper touchScreen_Wrapper{ get { return touchScreen; }  }
		#endregion

		//Psmove instance
		[HideInInspector] public PSMoveClient psmove = null;

		//Vive instance
		ISteamVR_Wrapper steamVR = null;
		ITouchScreen_Wrapper  touchScreen = null;
		/// <summary>
		/// Selects which branch of the switch in ReplayPreUpdate fills the controllers each frame.
		/// </summary>
		[Tooltip ("Input mapping will be set by Users")] public Mapping _mapping;
		[Tooltip ("Output to console any fire (0-9) button down")] public bool debugMapping = false;
		[Tooltip ("Feedback to know any states")] public ControllerInput.InputDebug debugRight;
		public ControllerInput.InputDebug debugLeft;
		/// <summary>
		/// Compared, in seconds, with the time since the combination began as measured by
		/// Time.timeSinceLevelLoad. Holding a combination for longer than this executes it.
		/// </summary>
		[Tooltip ("Time needed to take into account a modifier action")] public float modifierTime = 2f;
		/// <summary>
		/// DoUpdate copies this value and doubleDownTime into both controllers every frame, so
		/// changes in the inspector take effect on the next update.
		/// </summary>
		[Tooltip ("Time in millisecond for a long press detection")][Range(0.5f, 5f)] public float longPressTime = 1f;
		[Tooltip ("Time in millisecond for a double down detection")][Range(0.1f, 0.9f)] public float doubleDownTime = 0.5f;
		public Mapping mapping
		{
			get { return _mapping; }
			// Only stores the new value. The switch in ReplayPreUpdate picks it up on the next
			// frame, and nothing is reset when it changes.
			set
			{
				if (_mapping != value) {
					_mapping = value;
				}
			}
		}

		public IControllerInput right => _right;
		public IControllerInput left => _left;
		/// <summary>
		/// Same object as right, but typed as the concrete ControllerInput so the mapping code can
		/// pass it to the Apply helpers.
		/// </summary>
		public ControllerInput main => _right;

		/// <summary>
		/// Any Side value other than Left or Right returns null.
		/// </summary>
		public IControllerInput Get(Side side){
			IControllerInput value = null;
			switch(side){
				case Side.Left:
					value =left;
					break;
				case Side.Right:
					value =right;
					break;
			}
			return value;
		}

		/// <summary>
		/// Created once in OnEnable and kept across later disable and enable cycles, so their state
		/// survives re-enabling.
		/// </summary>
		ControllerInput _right;
		ControllerInput _left;
		/// <summary>
		/// Filled by InputDevices_deviceConnected. Until a device with the matching hand flag
		/// connects, they hold an invalid default device.
		/// </summary>
		XRController _xrLeft = new XRController();
		XRController _xrRight = new XRController();

		bool _locked = false;
		/// <summary>
		/// Pushes the value into both controllers' button and axis locks. _right and _left are
		/// dereferenced, so setting this before OnEnable has created them throws a
		/// NullReferenceException.
		/// </summary>
		public bool locked {
			get { return _locked; }
			set {
				_locked = value;
				_right.lockedButton 	= _locked;
				_right.lockedAxis 	= _locked;
				_left.lockedButton 	= _locked;
				_left.lockedAxis 	= _locked;
			}
		}

		/// <summary>
		/// In the INTERACHAT and ORKIDEA_ONLY_RIGHT mappings, altControl decides which hand
		/// receives the live mouse axes while the other hand eases back to zero.
		/// </summary>
		bool altControl = false;
		bool switchControl = false;

		#region Core
		/// <summary>
		/// Multiplied by Time.deltaTime to give the Lerp fraction used to ease simulated axes. At
		/// 60 fps, 10 × 0.0167 ≈ 0.167, so a value covers about a sixth of the remaining distance
		/// each frame. Mathf.Lerp clamps its fraction to 1, so at a deltaTime of 0.1 s or more the
		/// value jumps straight to its target.
		/// </summary>
		const float BUTTON_ANALOG_SIMULATION = 10.0f;

		/// <summary>
		/// Time.timeSinceLevelLoad when each combination started being held. 0 means not started,
		/// so a start stamped at exactly time 0 counts as unset and is stamped again on the next
		/// frame.
		/// </summary>
		float exitModifierTime 		= 0f;
		float restartModifierTime 	= 0f;

		/// <summary>
		/// Gate the restart and exit actions that DoUpdate triggers from buttons or held
		/// combinations.
		/// </summary>
		[HideInInspector] public bool applicationRestartAllowed = true;
		[HideInInspector] public bool applicationExitAllowed = true;

		private void OnEnable()
		{
			//XR devices
			var inputDevices = new List<InputDevice>();
			// Devices already connected before enabling raise no connected event, so they are
			// picked up here first. Later connections arrive through the subscription below.
			InputDevices.GetDevices(inputDevices);
			foreach (var device in inputDevices)
				InputDevices_deviceConnected(device);
			InputDevices.deviceConnected += InputDevices_deviceConnected;

			//VRSteam
			steamVR = GetComponent<ISteamVR_Wrapper>(); //VRSteam.SteamVR_Wrapper
			// Both lookups search only this GameObject and yield null when no such component is
			// present. The ANDROID mapping and ApplyTouchActionMapping use touchScreen without a
			// null check.
			touchScreen = GetComponent<ITouchScreen_Wrapper>();//TouchScreen_Wrapper

			//Use the correct implementation for different device
			if (touchScreen != null)
				touchScreen.Init();

			// HapticFeedback is passed as the callback each controller uses to send vibration to
			// its XR device.
			if(_right == null)
				_right = new ControllerInput("Right", Side.Right, HapticFeedback);

			if(_left == null)
				_left = new ControllerInput("Left", Side.Left, HapticFeedback);

			// Each controller gets a link to the other hand.
			_right.opposite = left;
			_left.opposite = right;
		}

		/// <summary>
		/// A device is stored for every hand flag it carries, so one device flagged both Left and
		/// Right fills both slots, and a device with neither flag, such as a headset, is ignored. A
		/// later connection with the same flag replaces the earlier device.
		/// </summary>
		private void InputDevices_deviceConnected(InputDevice device)
		{
			if (device.characteristics.HasFlag(InputDeviceCharacteristics.Left))
			{
				_xrLeft.device = device;
			}
			if (device.characteristics.HasFlag(InputDeviceCharacteristics.Right))
			{
				_xrRight.device = device;
			}
		}

		public override string asyncInitFamily { get { return "001_XR_CORE"; } }

		/// <summary>
		/// Runs from ReplayUpdate, both live and during replay, so these combinations also fire on
		/// replayed button sets. It does nothing until the async init of the 001_XR_CORE family has
		/// finished.
		/// </summary>
		private void DoUpdate()
		{
			if (!asyncInitDone)
				return;

			_right.longPressTime = longPressTime;
			_right.doubleDownTime = doubleDownTime;
			_left.longPressTime = longPressTime;
			_left.doubleDownTime = doubleDownTime;

			if (debugLeft.enabled) {
				debugLeft.Update (_left);
			}
			if (debugRight.enabled) {
				debugRight.Update (_right);
			}

			// Exit combination: PressMenu and PressCenter held at the same time, each on either
			// hand. Held from t=10.0 with modifierTime 2, the first frame stamps 10.0 and frames
			// after 12.0 yield Execute. Execute repeats on every frame the combination stays held.
			ModifierState stateEscape = ModifierState.Waiting;
			bool escapePressed 	= _right.buttonPressed.Contains(ButtonID.PressMenu) || _left.buttonPressed.Contains(ButtonID.PressMenu);
			bool f1Pressed 		= _right.buttonPressed.Contains(ButtonID.PressCenter) || _left.buttonPressed.Contains(ButtonID.PressCenter);
			if ( escapePressed && f1Pressed)
			{
				stateEscape = ModifierState.Active;
			}

			if (stateEscape == ModifierState.Active)
			{
				if (exitModifierTime == 0f)
				{
					exitModifierTime = Time.timeSinceLevelLoad;
				}
				else
				{
					if ( (Time.timeSinceLevelLoad - exitModifierTime) > modifierTime)
					{
						stateEscape = ModifierState.Execute;
					}
				}
			}
			else
			{
				exitModifierTime = 0f;
			}

			// Only the exit path honours locked. The restart path below runs even while input is
			// locked.
			if (!locked)
			{
				// A single Escape down edge on either hand opens the popup at once, without the
				// hold delay.
				if (_right.buttonDown.Contains(ButtonID.Escape) || _left.buttonDown.Contains(ButtonID.Escape) || stateEscape == ModifierState.Execute)
				{
					if ( applicationExitAllowed	&& ExitPopup.instance != null)
						ExitPopup.instance.Show(ExitPopup.PopupType.Exit);
				}
			}

			// Restart combination: StrafeGauche and StrafeDroit held together. In the INTERACHAT
			// mapping the R key feeds both buttons, so holding R alone for modifierTime satisfies
			// it.
			ModifierState stateReload = ModifierState.Waiting;
			bool escapePressed2 	= _right.buttonPressed.Contains(ButtonID.StrafeGauche) || _left.buttonPressed.Contains(ButtonID.StrafeGauche);
			bool f4Pressed 		= _right.buttonPressed.Contains(ButtonID.StrafeDroit) || _left.buttonPressed.Contains(ButtonID.StrafeDroit);
			if ( escapePressed2 && f4Pressed)
			{
				stateReload = ModifierState.Active;
			}

			if (stateReload == ModifierState.Active)
			{
				if (restartModifierTime == 0f)
				{
					restartModifierTime = Time.timeSinceLevelLoad;
				}
				else
				{
					if ( (Time.timeSinceLevelLoad - restartModifierTime) > modifierTime)
					{
						stateReload = ModifierState.Execute;
					}
				}
			}
			else
			{
				restartModifierTime = 0f;
			}

			// A reload down edge restarts at once. A combination held past the threshold calls
			// Restart again on every following frame while it stays held.
			if (_right.buttonDown.Contains(ButtonID.reload) || _left.buttonDown.Contains(ButtonID.reload) || stateReload == ModifierState.Execute)
			{
				if ( applicationRestartAllowed)
					NotifyManager.instance.Restart();
			}

		}

		#endregion

		/// <summary>
		/// Vibrates the XR device of the controller's hand. Any side other than Right uses the left
		/// device. Nothing happens when the device reports no haptic capabilities or does not
		/// support impulses.
		/// </summary>
		void HapticFeedback(ControllerInput controllerInput, float durationSeconds, float amplitude)
		{
			InputDevice device;
			if (controllerInput.side == Side.Right)
			{
				device = _xrRight.device;
			}
			else
			{
				device = _xrLeft.device;
			}

			HapticCapabilities capabilities;
			if (device.TryGetHapticCapabilities(out capabilities))
			{
				if (capabilities.supportsImpulse)
				{
					// Channel 0 is the first haptic channel of the device.
					uint channel = 0;
					device.SendHapticImpulse(channel, amplitude, durationSeconds);
				}
			}
		}

		/// <summary>
		/// Feeds the KeyCode's down, held and up state for this frame into ButtonMap. Several
		/// physical inputs may be mapped to the same ButtonID within one frame.
		/// </summary>
		void ApplyInputMapping(ControllerInput controllerInput, KeyCode keyCode, ButtonID buttonID)
		{
			controllerInput.ButtonMap(buttonID, 
				Input.GetKeyDown(keyCode),
				Input.GetKey(keyCode),
				Input.GetKeyUp(keyCode)
			);
		}

		/// <summary>
		/// name is a virtual button defined in Unity's input settings, not a KeyCode.
		/// </summary>
		void ApplyButtonMapping(ControllerInput controllerInput, string name, ButtonID buttonID)
		{
			controllerInput.ButtonMap(buttonID, 
				Input.GetButtonDown(name),
				Input.GetButton(name),
				Input.GetButtonUp(name)
			);
		}

		/// <summary>
		/// button is Unity's mouse button index: 0 primary, 1 secondary, 2 middle.
		/// </summary>
		void ApplyMouseButtonMapping(ControllerInput controllerInput, int button, ButtonID buttonID)
		{
			controllerInput.ButtonMap(buttonID, 
				Input.GetMouseButtonDown(button),
				Input.GetMouseButton(button),
				Input.GetMouseButtonUp(button)
			);
		}

		/// <summary>
		/// The hand's Side is cast to int and used as the touch index. This requires touchScreen to
		/// be non-null.
		/// </summary>
		void ApplyTouchActionMapping(ControllerInput controllerInput)
		{
			controllerInput.ButtonMap(
				ButtonID.PressActionSuperior, 
				touchScreen.IsDown((int)controllerInput.side),
				touchScreen.IsPressed((int)controllerInput.side),
				touchScreen.IsUp((int)controllerInput.side)
			);
		}

		/// <summary>
		/// Goes through the cached key name, "joystick {joystickId} button {buttonNum}", so the
		/// string is not rebuilt on every call.
		/// </summary>
		void ApplyJoystickButtonMapping(ControllerInput controllerInput, int buttonNum, ButtonID buttonID, int joystickId=1)
		{
			string f = GetJBFormat(buttonNum, joystickId);
			controllerInput.ButtonMap(buttonID, 
				GetJoystickButtonDown(f),
				GetJoystickButton(f),
				GetJoystickButtonUp(f)
			);
		}

		/// <summary>
		/// Passes the SteamVR wrapper's own down, held and up results straight through for one
		/// hand.
		/// </summary>
		void ApplyViveMapping(ControllerInput controllerInput, VRSteam.Side side, VRSteam.ButtonID button, ButtonID buttonID)
		{
			controllerInput.ButtonMap(buttonID, 
				steamVR.GetPressDown(side, button),
				steamVR.GetPress(side, button),
				steamVR.GetPressUp(side, button)
			);
		}

		/// <summary>
		/// Derives a button from the trackpad. The value on the chosen axis must exceed
		/// TRIGGER_VALUE. The edges come from comparing that result with the controller's current
		/// buttonPressed set rather than with a stored state. With isUp true and isHorizontal
		/// false, a pad y of 0.95 is pressed and 0.5 is not.
		/// </summary>
		void ApplyViveMappingFromAxis(ControllerInput controllerInput, VRSteam.Side side, ButtonID buttonID, bool isUp, bool isHorizontal, float TRIGGER_VALUE = 0.9f)
		{
			Vector2 axisValue = new Vector2(
				steamVR.GetAxis(side, VRSteam.ButtonID.Pad_X),
				steamVR.GetAxis(side, VRSteam.ButtonID.Pad_Y)
			);
			bool isButtonPressed = (isHorizontal?axisValue.x:axisValue.y) > (isUp?TRIGGER_VALUE:-TRIGGER_VALUE);
			bool isButtonUp = !isButtonPressed && controllerInput.buttonPressed.Contains(buttonID);
			bool isButtonDown = isButtonPressed && !controllerInput.buttonPressed.Contains(buttonID);

			controllerInput.ButtonMap(buttonID, isButtonDown, isButtonPressed, isButtonUp);
		}

		/// <summary>
		/// Edge detection from a polled bool. Polls of false, true, true, false give isDown false,
		/// true, false, false and isUp false, false, false, true. When the device is invalid, the
		/// stored flags from the last valid poll are sent again unchanged.
		/// </summary>
		private void ApplyXRMapping(ControllerInput controllerInput, XRController xrDevice, InputFeatureUsage<bool> usages, ButtonID buttonID)
		{
			XRController.StateValue stateValue;
			if(!xrDevice.pressedStates.TryGetValue(buttonID, out stateValue))
			{
				stateValue = new XRController.StateValue();
				xrDevice.pressedStates.Add(buttonID, stateValue);
			}
			if (xrDevice.isValid)
			{
				bool isPressed;
				xrDevice.device.TryGetFeatureValue(usages, out isPressed);

				//Get states
				if (!isPressed && stateValue.isPressed)
				{
					stateValue.isUp = true;
				}
				else
				{
					stateValue.isUp = false;
				}
				if(isPressed && !stateValue.isDown && !stateValue.isPressed)
				{
					stateValue.isDown = true;
				}
				else
				{
					stateValue.isDown = false;
				}
				stateValue.isPressed = isPressed;
			}
			controllerInput.ButtonMap(buttonID, stateValue.isDown, stateValue.isPressed, stateValue.isUp);
		}

		/// <summary>
		/// Same edge logic as ApplyXRMapping, with pressed meaning the chosen stick axis exceeds
		/// the threshold. The Quest mapping uses 0.7 on y, so pushing the stick forward past 0.7
		/// presses Teleport.
		/// </summary>
		private void ApplyXRMappingFromAxis(ControllerInput controllerInput, XRController xrDevice, InputFeatureUsage<Vector2> usages, ButtonID buttonID, bool isUp, bool isHorizontal, float TRIGGER_VALUE=0.9f)
		{
			XRController.StateValue stateValue;
			if(!xrDevice.pressedStates.TryGetValue(buttonID, out stateValue))
			{
				stateValue = new XRController.StateValue();
				xrDevice.pressedStates.Add(buttonID, stateValue);
			}
			if (xrDevice.isValid)
			{
				Vector2 axisValue;
				xrDevice.device.TryGetFeatureValue(usages, out axisValue);

				bool isPressed = (isHorizontal?axisValue.x:axisValue.y) > (isUp?TRIGGER_VALUE:-TRIGGER_VALUE);

				//Get states
				if (!isPressed && stateValue.isPressed)
				{
					stateValue.isUp = true;
				}
				else
				{
					stateValue.isUp = false;
				}
				if(isPressed && !stateValue.isDown && !stateValue.isPressed)
				{
					stateValue.isDown = true;
				}
				else
				{
					stateValue.isDown = false;
				}
				
				stateValue.isPressed = isPressed;
			}
			controllerInput.ButtonMap(buttonID, stateValue.isDown, stateValue.isPressed, stateValue.isUp);
		}

		/// <summary>
		/// Builds a digital axis from two joystick buttons: +1 when only the positive button is
		/// held, -1 when only the negative one is held, and 0 when both or neither are held.
		/// </summary>
		float GenerateAxisFromButton( int positiveButton, int negativeButton, int joystickNum)
		{
			float v = 0;
			string f = GetJBFormat(positiveButton, joystickNum);
			string b = GetJBFormat(negativeButton, joystickNum);
			bool up = GetJoystickButton(f);
			bool down = GetJoystickButton(b);
			if (up && !down)
			{
				v=1;
			}
			else if (!up && down)
			{
				v=-1;
			}
			return v;
		}

		/// <summary>
		/// Picks a shortcut from the dominant pad direction. For x=0.3 and y=-0.8, y dominates and
		/// is negative, giving ShortcutA. A tie such as 0.5, 0.5 goes to the vertical branch,
		/// giving ShortcutY. Exactly zero on both axes gives none.
		/// </summary>
		ButtonID GetButtonFromAxis(float x, float y)
		{
			float axisHorizontal 	= Mathf.Abs(x);
			float axisVertical = Mathf.Abs(y);
			if (x == 0 && y==0)
				return ButtonID.none;
			else if (axisHorizontal > axisVertical)
			{
				return x>0 ? ButtonID.ShortcutB : ButtonID.ShortcutX;
			}
			else 
			{
				return y>0 ? ButtonID.ShortcutY : ButtonID.ShortcutA;
			}
		}

		/// <summary>
		/// The numeric overloads go through the static name cache. The string overloads take a
		/// ready-made key name.
		/// </summary>
		public static bool GetJoystickButton(int buttonNum, int joystickId)
		{
			return Input.GetKey(GetJBFormat(buttonNum, joystickId));
		}

		public static bool GetJoystickButtonDown(int buttonNum, int joystickId)
		{
			return Input.GetKeyDown(GetJBFormat(buttonNum, joystickId));
		}

		public static bool GetJoystickButtonUp(int buttonNum, int joystickId)
		{
			return Input.GetKeyUp(GetJBFormat(buttonNum, joystickId));
		}

		public static bool GetJoystickButton(string name)
		{
			return Input.GetKey(name);
		}

		public static bool GetJoystickButtonDown(string name)
		{
			return Input.GetKeyDown(name);
		}

		public static bool GetJoystickButtonUp(string name)
		{
			return Input.GetKeyUp(name);
		}

		/// <summary>
		/// A joystickId of 0 or below reads the bare axis name, and a positive id reads
		/// "{axisName}-J{id}". The resulting name must be defined in Unity's input settings.
		/// </summary>
		float GetAxis(string axisName, int joystickId=0)
		{
			return Input.GetAxis(
				GetJBFormat(axisName, joystickId)
			);
		}

		/// <summary>
		/// Touch translation and rotation axes are indexed by the Axis enum cast to int. Both
		/// require touchScreen.
		/// </summary>
		float GetAndroidTranslationAxis(Axis axis)
		{
			return touchScreen.GetTranslationAxis((int)axis);
		}

		float GetAndroidRotationAxis(Axis axis)
		{
			return touchScreen.GetRotationAxis((int)axis);
		}

		/// <summary>
		/// Logs only non-zero values and uses the "-J" suffix in the message only for positive
		/// joystick ids.
		/// </summary>
		void DebugAxis(string axisName, int joystickId=0)
		{
			if (GetAxis(axisName, joystickId) != 0) {
				if (joystickId > 0) {
					Debug.LogFormat ("{0}-J{1} = {2}", axisName, joystickId, GetAxis(axisName, joystickId));
				} else {
					Debug.LogFormat ("{0} = {1}", axisName, GetAxis(axisName, joystickId));
				}
			}
		}
		#region Cache system
			/// <summary>
			/// A static list shared by every instance, created on first lookup. Lookups are linear,
			/// and each distinct button or axis pair adds one entry that stays for the life of the
			/// process.
			/// </summary>
			static List<JoystickMappingCacheID> _JBcache; 

			class JBCache
			{
			}

			/// <summary>
			/// Holds one formatted input name, computed once in the constructor. Button entries
			/// store a null axisName. Axis entries store buttonNum -1, so the two kinds of entry do
			/// not match each other's lookups.
			/// </summary>
			class JoystickMappingCacheID
			{
				public string stringMapping{get; private set;}
				string axisName;
				int buttonNum;
				int joystickId;
				public JoystickMappingCacheID(int buttonNum, int joystickId, string axisName)
				{
					this.buttonNum = buttonNum;
					this.axisName = axisName;
					this.joystickId = joystickId;
					// Examples: button 3 on joystick 2 gives "joystick 2 button 3".
					// ("[XR]Vertical", 1) gives "[XR]Vertical-J1". ("[XR]Vertical", 0) gives
					// "[XR]Vertical".
					if(string.IsNullOrEmpty(axisName))
						stringMapping = string.Format("joystick {0} button {1}", joystickId, buttonNum);
					else if (joystickId > 0)
						stringMapping = string.Format("{0}-J{1}", axisName, joystickId);
					else
						stringMapping = string.Format("{0}", axisName);
				}

				/// <summary>
				/// Matches only the button number and joystick id. Axis entries carry buttonNum -1,
				/// so they match only a lookup for button -1.
				/// </summary>
				public bool Equals(int buttonNum, int joystickId)
				{
					return this.buttonNum == buttonNum && this.joystickId == joystickId;
				}

				public bool Equals(string axisName, int joystickId)
				{
					return this.axisName == axisName && this.joystickId == joystickId;
				}
			}

			/// <summary>
			/// Returns the first cached entry for the pair, or formats, stores and returns a new
			/// one.
			/// </summary>
			private static string GetJBFormat(int buttonNum, int joystickId)
			{
				if (_JBcache == null)
					_JBcache = new List<JoystickMappingCacheID>(20);
				
				bool has = false;
				string str = null;
				for (int i = 0; i < _JBcache.Count; ++i)
				{
					if(_JBcache[i].Equals(buttonNum, joystickId))
					{
						str = _JBcache[i].stringMapping;
						has = true;
						break;
					}
				}
				if(!has)
				{
					var newObj = new JoystickMappingCacheID(buttonNum, joystickId, null);
					str = newObj.stringMapping;
					_JBcache.Add(newObj);
				}
				
				return str;
			}

			/// <summary>
			/// The loop does not stop at a match, but entries are added only when none matches, so
			/// at most one entry matches and the result equals the first match.
			/// </summary>
			private static string GetJBFormat(string axisName, int joystickId)
			{
				if (_JBcache == null)
					_JBcache = new List<JoystickMappingCacheID>(20);
				
				bool has = false;
				string str = null;
				for (int i = 0; i < _JBcache.Count; ++i)
				{
					if(_JBcache[i].Equals(axisName, joystickId))
					{
						str = _JBcache[i].stringMapping;
						has = true;
					}
				}
				if(!has)
				{
					var newObj = new JoystickMappingCacheID(-1, joystickId, axisName);
					str = newObj.stringMapping;
					_JBcache.Add(newObj);
				}
				
				return str;
			}
		#endregion

		#region Mapping

		/// <summary>
		/// The per-frame mapping pass. While replaying it does nothing, because
		/// ReplayUpdateReplaying supplies the button sets. Otherwise both controllers are cleared
		/// first, so every ButtonMap call below builds this frame's sets from scratch.
		/// </summary>
		public override void ReplayPreUpdate()
		{
			//Update all mapping input to ControllerInput
			if(GetReplayState() != ReplayManager.State.Replaying)
			{
				_right.Clear();
				_left.Clear();
				if (!locked)
				{
					// The Lerp fraction for this frame's eased axes. See BUTTON_ANALOG_SIMULATION.
					float compensation = BUTTON_ANALOG_SIMULATION * Time.deltaTime;
					switch (mapping)
					{
						// Desktop layout: the mouse axes and the scroll wheel drive the right
						// hand, and every left-hand axis is zeroed.
						case Mapping.STANDALONE:
							if (!_right.lockedAxis)
							{
								_right.axisHorizontal 		= GetAxis("[XR]Horizontal", 0);
								_right.axisVertical 		= GetAxis("[XR]Vertical", 0);
								_right.axisTrigger 	= 0f;
								_right.padHorizontal = 0f;
								_right.padVertical	= Input.GetAxis("[XR]Mouse ScrollWheel");
							}

							if (!_left.lockedAxis)
							{
								_left.axisHorizontal 		= 0f;
								_left.axisVertical 		= 0f;
								_left.axisTrigger 	= 0f;
								_left.padHorizontal = 0f;
								_left.padVertical		= 0f;
							}

							ApplyInputMapping(_right, KeyCode.Escape, 	ButtonID.Escape);
							ApplyMouseButtonMapping(_right, 0, 			ButtonID.PressActionSuperior);
							ApplyMouseButtonMapping(_right, 1, 			ButtonID.PressActionInferior);
							ApplyInputMapping(_right, KeyCode.LeftControl, 		ButtonID.StrafeGauche);
							ApplyInputMapping(_right, KeyCode.R, 		ButtonID.StrafeDroit);

						break;
						case Mapping.INTERACHAT:
							ApplyInputMapping(_right, KeyCode.Tab, 				ButtonID.Run);
							ApplyInputMapping(_left, KeyCode.Tab, 				ButtonID.Run);
							// A Run release on either hand swaps the active hand. Both active:
							// left turns off. Only right active: right off and left on. Only left
							// active: left off and right on. Neither active: both on. The message
							// is sent only in the last three cases.
							if (_right.buttonUp.Contains(ButtonID.Run) || _left.buttonUp.Contains(ButtonID.Run))
							{
								if (right.active && left.active)
								{
									left.active = false;
								}
								else
								{
									right.active = !right.active;
									left.active = !left.active;
									NotifyManager.SendMessage(this, "user_hand_switch");
								}
							}

							// Axes are written only when neither hand's axes are locked, so one
							// locked hand freezes both.
							if (!_right.lockedAxis && !_left.lockedAxis)
							{
								if (!altControl)
								{
									_right.axisHorizontal 		= GetAxis("[XR]Horizontal", 0);
									_right.axisVertical 		= GetAxis("[XR]Vertical", 0);
									_right.padVertical	= Input.GetAxis("[XR]Mouse ScrollWheel");
								}
								else
								{
									// The hand without the mouse eases toward zero instead of
									// jumping there.
									_right.axisHorizontal 		= Mathf.Lerp(_right.axisHorizontal, 0.0f, compensation);
									_right.axisVertical 	= Mathf.Lerp(_right.axisVertical, 0.0f, compensation);
									_right.padVertical	= Mathf.Lerp(_right.padVertical, 0.0f, compensation);

								}
								if (altControl)
								{		
									_left.axisHorizontal 		= GetAxis("[XR]Horizontal", 0);
									_left.axisVertical 		= GetAxis("[XR]Vertical", 0);
									_left.padVertical	= Input.GetAxis("[XR]Mouse ScrollWheel");
								}
								else
								{
									_left.axisHorizontal 		= Mathf.Lerp(_left.axisHorizontal, 0.0f, compensation);
									_left.axisVertical 		= Mathf.Lerp(_left.axisVertical, 0.0f, compensation);
									_left.padVertical	= Mathf.Lerp(_left.padVertical, 0.0f, compensation);
								}

								// Left axis trigger
								float leftTrig = 0f;
								if (Input.GetKey(KeyCode.U))
									leftTrig+= 1f;
								_left.axisTrigger = Mathf.Lerp(_left.axisTrigger, leftTrig, compensation);

								// Right axis trigger
								float rightTrig = 0f;
								if (Input.GetKey(KeyCode.O))
									rightTrig+= 1f;
								_right.axisTrigger = Mathf.Lerp(_right.axisTrigger, rightTrig, compensation);

								//alt + left axis right
								float left = 0f;
								if (Input.GetKey(KeyCode.J))
									left-= 1f;
								if (Input.GetKey(KeyCode.L))
									left+= 1f;
								_left.padHorizontal 		= Mathf.Lerp(_left.padHorizontal, left, compensation);

								//alt + left axis forward
								float forward = 0f;
								if (Input.GetKey(KeyCode.I))
									forward+= 1f;
								if (Input.GetKey(KeyCode.K))
									forward-= 1f;
								// Overwrites the left padVertical written above. For the left
								// hand, the scroll wheel value only serves as this Lerp's starting
								// point.
								_left.padVertical 		= Mathf.Lerp(_left.padVertical, forward, compensation);
							}
							// Escape and the R, C key bindings go to main, which is the right
							// controller. R feeds both strafe buttons at once.
							ApplyInputMapping(main, KeyCode.Escape, 	ButtonID.Escape);
							ApplyInputMapping(main, KeyCode.R, 			ButtonID.StrafeGauche);
							ApplyInputMapping(main, KeyCode.R, 			ButtonID.StrafeDroit);
							ApplyInputMapping(main, KeyCode.C, 			ButtonID.Crouch);
							// The mouse buttons are mapped to both hands. The hand-swap logic
							// above decides which hand is active.
							ApplyMouseButtonMapping(_right, 0, 			ButtonID.PressActionSuperior);
							ApplyMouseButtonMapping(_right, 1, 			ButtonID.Secondary);
							ApplyMouseButtonMapping(_right, 2, 			ButtonID.PressActionInferior);
							ApplyInputMapping(_right, KeyCode.T, 		ButtonID.Teleport);
							ApplyMouseButtonMapping(_left, 0, 			ButtonID.PressActionSuperior);
							ApplyMouseButtonMapping(_left, 1, 			ButtonID.Secondary);
							ApplyMouseButtonMapping(_left, 2, 			ButtonID.PressActionInferior);
							ApplyInputMapping(_left, KeyCode.T, 		ButtonID.Teleport);
						
						break;

						case Mapping.ANDROID:
							// In the editor without touch debugging, this mapping behaves like
							// STANDALONE. On a device it reads touches. Both paths read
							// touchScreen, so it must exist for this mapping.
							if (Application.isEditor && !touchScreen.isDebug)
							{
								if (!_right.lockedAxis)
								{
									_right.axisHorizontal 		= GetAxis("[XR]Horizontal", 0);
									_right.axisVertical 		= GetAxis("[XR]Vertical", 0);
									_right.axisTrigger 	= 0f;
									_right.padHorizontal = 0f;
									_right.padVertical	= Input.GetAxis("[XR]Mouse ScrollWheel");
								}

								if (!_left.lockedAxis)
								{
									_left.axisHorizontal 		= 0f;
									_left.axisVertical 		= 0f;
									_left.axisTrigger 	= 0f;
									_left.padHorizontal = 0f;
									_left.padVertical		= 0f;
								}

								ApplyInputMapping(_right, KeyCode.Escape, 	ButtonID.Escape);
								ApplyMouseButtonMapping(_right, 0, 			ButtonID.PressActionSuperior);
								ApplyMouseButtonMapping(_right, 1, 			ButtonID.PressActionInferior);
								ApplyInputMapping(_right, KeyCode.LeftControl, 		ButtonID.StrafeGauche);
								ApplyInputMapping(_right, KeyCode.R, 		ButtonID.StrafeDroit);
							}
							else
							{
								// Refreshes the touch state before the axes below read it, so they
								// reflect this frame's touches.
								touchScreen.UpdateTouchPositions();

								if (!_right.lockedAxis)
								{
									// Touch translation drives the right hand's axes and touch
									// rotation drives the left hand's.
									_right.axisHorizontal = GetAndroidTranslationAxis(Axis.Axis0);
									_right.axisVertical 	= GetAndroidTranslationAxis(Axis.Axis1);
									_right.axisTrigger 	= 0f;
									_right.padHorizontal = 0f;
									_right.padVertical = 0f;
								}

								if (!_left.lockedAxis)
								{
									_left.axisHorizontal 	= GetAndroidRotationAxis(Axis.Axis0);
									_left.axisVertical 	= GetAndroidRotationAxis(Axis.Axis1);
									_left.axisTrigger 	= 0f;
									_left.padHorizontal = 0f;
									_left.padVertical 	= 0f;
								}
								ApplyTouchActionMapping(_right);
								ApplyTouchActionMapping(_left);
							}
						break;

					case Mapping.FR4_NIRVANA:							
								// Joystick button 3 is Run, for the hand swap, and is also mapped
								// to ShortcutY. Buttons 0 to 2 likewise feed both an action and a
								// shortcut.
								ApplyJoystickButtonMapping(_right, 3, 		ButtonID.Run, _right.joystickID);
								ApplyJoystickButtonMapping(_left, 3, 		ButtonID.Run, _left.joystickID);
								if (_right.buttonUp.Contains(ButtonID.Run) || _left.buttonUp.Contains(ButtonID.Run))
								{
									if (right.active && left.active)
									{
										left.active = false;
									}
									else
									{
										right.active = !right.active;
										left.active = !left.active;
										NotifyManager.SendMessage(this, "user_hand_switch");
									}
								}

								if (!_right.lockedAxis)
								{
									// Each hand reads the axes of its own joystickID. The left
									// hand uses the R-suffixed stick axes and the P-suffixed pad
									// axes.
									_right.axisHorizontal 	= GetAxis("[XR]Horizontal", _right.joystickID);
									_right.axisVertical 	= GetAxis("[XR]Vertical", _right.joystickID);
									_right.axisTrigger 	= GetAxis("[XR]TriggerR", _right.joystickID);
								}

								if (!_left.lockedAxis)
								{
									_left.axisHorizontal 		= GetAxis("[XR]HorizontalR", _left.joystickID);
									_left.axisVertical 		= GetAxis("[XR]VerticalR", _left.joystickID);
									_left.axisTrigger 		= GetAxis("[XR]TriggerL", _left.joystickID);

									_left.padHorizontal		= GetAxis("[XR]HorizontalP", _left.joystickID);
									_left.padVertical 		= GetAxis("[XR]VerticalP", _left.joystickID);
								}

								ApplyInputMapping(_right, KeyCode.Escape, 	ButtonID.Escape);
								ApplyJoystickButtonMapping(_right, 0, 			ButtonID.PressActionSuperior, _right.joystickID);
								ApplyJoystickButtonMapping(_right, 2, 			ButtonID.PressActionInferior, _right.joystickID);
								ApplyJoystickButtonMapping(_right, 6, 			ButtonID.SwitchHand, _right.joystickID);
								ApplyJoystickButtonMapping(_right, 8, 			ButtonID.Teleport, _right.joystickID);
								ApplyJoystickButtonMapping(_right, 0, 			ButtonID.ShortcutA, _right.joystickID);
								ApplyJoystickButtonMapping(_right, 1, 			ButtonID.ShortcutB, _right.joystickID);
								ApplyJoystickButtonMapping(_right, 2, 			ButtonID.ShortcutX, _right.joystickID);
								ApplyJoystickButtonMapping(_right, 3, 			ButtonID.ShortcutY, _right.joystickID);

								ApplyJoystickButtonMapping(_left, 0, 			ButtonID.PressActionSuperior, _left.joystickID);
								ApplyJoystickButtonMapping(_left, 2, 			ButtonID.PressActionInferior, _left.joystickID);
								ApplyJoystickButtonMapping(_left, 8, 			ButtonID.Teleport, _left.joystickID);
								ApplyJoystickButtonMapping(_left, 0, 			ButtonID.ShortcutA, _left.joystickID);
								ApplyJoystickButtonMapping(_left, 1, 			ButtonID.ShortcutB, _left.joystickID);
								ApplyJoystickButtonMapping(_left, 2, 			ButtonID.ShortcutX, _left.joystickID);
								ApplyJoystickButtonMapping(_left, 3, 			ButtonID.ShortcutY, _left.joystickID);

								//Menu modifier
								ApplyJoystickButtonMapping(_right, 9, 		ButtonID.MenuModifier, _right.joystickID);
								ApplyJoystickButtonMapping(_left, 9, 		ButtonID.MenuModifier, _left.joystickID);
						break;

						case Mapping.OCULUS_TOUCH:
							// The PSMoveClient is added once, on the first frame of this mapping,
							// and then reused.
							if (psmove == null) {
								psmove = gameObject.AddComponent<PSMoveClient>();
							}
							if (!_left.lockedAxis)
							{
								_left.axisTrigger 	= GetAxis("[XR]TriggerL", _left.joystickID);
								_left.axisHorizontal 	= GetAxis("[XR]Horizontal", _left.joystickID);
								_left.axisVertical 		= GetAxis("[XR]Vertical", _left.joystickID);
								_left.padHorizontal 		= GetAxis("[XR]HorizontalP", _left.joystickID);
								_left.padVertical 		= GetAxis("[XR]VerticalP", _left.joystickID);
							}
							if (!_right.lockedAxis)
							{
								_right.axisTrigger 	= GetAxis("[XR]TriggerL", _right.joystickID);
								_right.axisHorizontal 	= GetAxis("[XR]Horizontal", _right.joystickID);
								_right.axisVertical 		= GetAxis("[XR]Vertical", _right.joystickID);
								_right.padHorizontal 		= GetAxis("[XR]HorizontalP", _right.joystickID);
								_right.padVertical 		= GetAxis("[XR]VerticalP", _right.joystickID);
							}

							// Each physical button can feed more than one ButtonID. Here button 1
							// drives a strafe and a shortcut on each hand.
							ApplyJoystickButtonMapping(_left, 3, 			ButtonID.PressActionSuperior, _left.joystickID);
							ApplyJoystickButtonMapping(_left, 0, 			ButtonID.PressActionInferior, _left.joystickID);
							ApplyJoystickButtonMapping(_left, 1, 			ButtonID.StrafeGauche,	_left.joystickID);
							ApplyJoystickButtonMapping(_left, 1, 			ButtonID.ShortcutY, _left.joystickID);
							ApplyJoystickButtonMapping(_left, 2, 			ButtonID.Crouch, _left.joystickID);
							ApplyJoystickButtonMapping(_left, 8, 			ButtonID.Teleport, _left.joystickID);
							ApplyJoystickButtonMapping(_left, 7, 			ButtonID.Start, _left.joystickID);

							ApplyJoystickButtonMapping(_right, 3, 			ButtonID.PressActionSuperior, _right.joystickID);
							ApplyJoystickButtonMapping(_right, 0, 			ButtonID.PressActionInferior, _right.joystickID);
							ApplyJoystickButtonMapping(_right, 1, 			ButtonID.StrafeDroit,	_right.joystickID);
							ApplyJoystickButtonMapping(_right, 1, 			ButtonID.ShortcutB, _right.joystickID);
							ApplyJoystickButtonMapping(_right, 2, 			ButtonID.Crouch, _right.joystickID);
							ApplyJoystickButtonMapping(_right, 8, 			ButtonID.Teleport, _right.joystickID);
							ApplyJoystickButtonMapping(_right, 7, 			ButtonID.Start, _right.joystickID);
							
							break;

						case Mapping.WAND:
							if (!_left.lockedAxis)
							{
								// wasTeleport comes from the axis values still on the controller
								// before this frame's overwrite. Comparing it with isTeleport
								// gives the edges: false→true is down and pressed, true→true is
								// pressed, and true→false is up.
								bool wasTeleport = WandNavigation.CheckTeleportAxisActivation(_left.axisVertical, _left.axisHorizontal);
								// The left wand negates TriggerL for vertical. The right wand
								// instead negates TriggerR for horizontal.
								_left.axisVertical 		= -GetAxis("[XR]TriggerL", _left.joystickID);
								_left.axisHorizontal 	= GetAxis("[XR]TriggerR", _left.joystickID);
								// The pad axes come from button pairs, and the pairs are reversed
								// between the hands. Left pad vertical is +1 on button 2, right
								// pad vertical is +1 on button 1.
								_left.padVertical 		= GenerateAxisFromButton(2, 1, _left.joystickID);
								_left.padHorizontal 	= GenerateAxisFromButton(3, 0, _left.joystickID);
								bool isTeleport = WandNavigation.CheckTeleportAxisActivation(_left.axisVertical, _left.axisHorizontal);
								_left.ButtonMap(ButtonID.Teleport, !wasTeleport && isTeleport, isTeleport, wasTeleport && !isTeleport);
							}
							if (!_right.lockedAxis)
							{
								bool wasTeleport = WandNavigation.CheckTeleportAxisActivation(_right.axisVertical, _right.axisHorizontal);
								_right.axisVertical 	= GetAxis("[XR]TriggerL", _right.joystickID);
								_right.axisHorizontal 	= -GetAxis("[XR]TriggerR", _right.joystickID);
								_right.padVertical 		= GenerateAxisFromButton(1, 2, _right.joystickID);
								_right.padHorizontal 	= GenerateAxisFromButton(0, 3, _right.joystickID);
								bool isTeleport = WandNavigation.CheckTeleportAxisActivation(_right.axisVertical, _right.axisHorizontal);
								_right.ButtonMap(ButtonID.Teleport, !wasTeleport && isTeleport, isTeleport, wasTeleport && !isTeleport);
							}

							ApplyJoystickButtonMapping(_left, 15, 			ButtonID.PressActionSuperior, _left.joystickID);
							ApplyJoystickButtonMapping(_left, 14, 			ButtonID.PressActionInferior, _left.joystickID);
							ApplyJoystickButtonMapping(_left, 8, 			ButtonID.StrafeGauche, _left.joystickID);
							ApplyJoystickButtonMapping(_left, 13, 			ButtonID.Start, _left.joystickID);
							ApplyJoystickButtonMapping(_left, 2, 			ButtonID.ShortcutX, _left.joystickID);
							ApplyJoystickButtonMapping(_left, 1, 			ButtonID.ShortcutB, _left.joystickID);
							ApplyJoystickButtonMapping(_left, 3, 			ButtonID.ShortcutA, _left.joystickID);
							ApplyJoystickButtonMapping(_left, 0, 			ButtonID.ShortcutY, _left.joystickID);

							ApplyJoystickButtonMapping(_right, 15, 			ButtonID.PressActionSuperior, _right.joystickID);
							ApplyJoystickButtonMapping(_right, 14, 			ButtonID.PressActionInferior, _right.joystickID);
							ApplyJoystickButtonMapping(_right, 9, 			ButtonID.StrafeDroit, _right.joystickID);
							ApplyJoystickButtonMapping(_right, 12, 			ButtonID.Start, _right.joystickID);
							ApplyJoystickButtonMapping(_right, 1, 			ButtonID.ShortcutX, _right.joystickID);
							ApplyJoystickButtonMapping(_right, 2, 			ButtonID.ShortcutB, _right.joystickID);
							ApplyJoystickButtonMapping(_right, 0, 			ButtonID.ShortcutA, _right.joystickID);
							ApplyJoystickButtonMapping(_right, 3, 			ButtonID.ShortcutY, _right.joystickID);
							break;

						case Mapping.HTCVIVE:
							
							// Iterates every VRSteam.Side value. Only Right and Left map to a
							// controller, and a side is skipped while the wrapper reports it
							// inactive.
							foreach (VRSteam.Side side in (VRSteam.Side[])System.Enum.GetValues(typeof(VRSteam.Side)))
							{
								ControllerInput controllerInput = null;
								if (side == VRSteam.Side.Right)
								{
									controllerInput = _right;
								}
								else if (side == VRSteam.Side.Left)
								{
									controllerInput = _left;
								}

								if (controllerInput != null && steamVR.IsActive(side))
								{
									// joystickID takes the SteamVR device index while this mapping
									// is active.
									controllerInput.joystickID = steamVR.GetDeviceIndex(side);
									float viveAxisHorizontal = steamVR.GetAxis(side, VRSteam.ButtonID.Pad_X);
									float viveAxisVertical = steamVR.GetAxis(side, VRSteam.ButtonID.Pad_Y);
									if (!controllerInput.lockedAxis)
									{
										controllerInput.axisHorizontal		= viveAxisHorizontal;
										controllerInput.axisVertical 		= viveAxisVertical;
										controllerInput.axisTrigger 	= steamVR.GetAxis(side, VRSteam.ButtonID.Trigger_Axis);
										controllerInput.axisGrip		= steamVR.GetAxis(side, VRSteam.ButtonID.Grip_Axis);
									}

									// overlayButton is set from the pad direction even when the
									// axes are locked.
									controllerInput.overlayButton = GetButtonFromAxis(viveAxisHorizontal, viveAxisVertical);
									ApplyViveMapping(controllerInput, side, VRSteam.ButtonID.Pad, 			ButtonID.StrafeGauche);
                                    ApplyViveMapping(controllerInput, side, VRSteam.ButtonID.Trigger, 		ButtonID.PressActionSuperior);
                                    ApplyViveMapping(controllerInput, side, VRSteam.ButtonID.Menu, 			ButtonID.Menu);
                                    ApplyViveMapping(controllerInput, side, VRSteam.ButtonID.Grip, 			ButtonID.PressActionInferior);

									// Queries head-mounted devices on every frame and for each
									// side. Only the first headset found is used, because of the
									// break below.
									var inputDevices = new List<InputDevice>();
									InputDevices.GetDevicesWithCharacteristics(InputDeviceCharacteristics.HeadMounted, inputDevices);
									if(inputDevices.Count > 0)
									{
							            foreach (var device in inputDevices){
											string vendor = HeadsetUser.GetHeadsetTypeFromHeadsetName(XRUser.Vive, device.name);
							                // HTCVive is the type used when the headset name
							                // yields no vendor string.
							                UserBase.ControllerType ctrlType = UserBase.ControllerType.HTCVive;
							                if (!string.IsNullOrEmpty(vendor))
							                	System.Enum.TryParse<UserBase.ControllerType>(vendor, out ctrlType);

											if(ctrlType == UserBase.ControllerType.PicoNeo3){
												// On this headset, Teleport comes from pushing the
												// pad forward past 0.9 rather than from a SteamVR
												// button.
												ApplyViveMappingFromAxis(controllerInput, side, ButtonID.Teleport, true, false);
												if(side == VRSteam.Side.Left){
                                    				ApplyViveMapping(controllerInput, side, VRSteam.ButtonID.ButtonY, ButtonID.ShortcutY);
												} else {
                                    				ApplyViveMapping(controllerInput, side, VRSteam.ButtonID.ButtonB, ButtonID.ShortcutB );
												}
											} else if(ctrlType == UserBase.ControllerType.Cosmos){
												ApplyViveMapping(controllerInput, side, VRSteam.ButtonID.Teleport, 			ButtonID.Teleport);
												if(side == VRSteam.Side.Left){
                                    				ApplyViveMapping(controllerInput, side, VRSteam.ButtonID.ButtonY, ButtonID.ShortcutY);
												} else {
                                    				ApplyViveMapping(controllerInput, side, VRSteam.ButtonID.ButtonB, ButtonID.ShortcutB );
												}
											} else {
												ApplyViveMapping(controllerInput, side, VRSteam.ButtonID.Teleport, 			ButtonID.Teleport);
											}
							                break;
							            }
									}

									//swap mapping
									Swapping.Info result = controllerInput.axisSwapResult;
                                    // A swap result gives a haptic pulse only when debugMapping is
                                    // on.
                                    if (result.result == Swapping.Result.Swap)
                                    {
                                        if (debugMapping)
                                            controllerInput.HapticFeedback();
                                    }

								}
							}
							break;
						case Mapping.OCULUS_QUEST:
							if (!_right.lockedAxis)
							{
								// The Quest layout reads the XR devices directly and ignores the
								// joystickID values used by other mappings.
								_xrRight.device.TryGetFeatureValue(CommonUsages.primary2DAxis, out Vector2 axis);
								_right.axisHorizontal = axis.x;
								_right.axisVertical = axis.y;
								_xrRight.device.TryGetFeatureValue(CommonUsages.trigger, out float trigger);
								_right.axisTrigger = trigger;
							}
							if (!_left.lockedAxis)
							{
								_xrLeft.device.TryGetFeatureValue(CommonUsages.primary2DAxis, out Vector2 axis);
								_left.axisHorizontal = axis.x;
								_left.axisVertical = axis.y;
								_xrLeft.device.TryGetFeatureValue(CommonUsages.trigger, out float trigger);
								_left.axisTrigger = trigger;
							}

							ApplyXRMapping(_right, _xrRight, CommonUsages.triggerButton, ButtonID.PressActionSuperior);
							ApplyXRMapping(_right, _xrRight, CommonUsages.primaryButton, ButtonID.PressActionInferior);
							ApplyXRMapping(_right, _xrRight, CommonUsages.secondaryButton, ButtonID.ShortcutB);
							// Teleport is derived from the stick's y axis exceeding 0.7, with
							// edges kept in pressedStates.
							ApplyXRMappingFromAxis(_right, _xrRight, CommonUsages.primary2DAxis, ButtonID.Teleport, true, false, 0.7f);

							ApplyXRMapping(_left, _xrLeft, CommonUsages.triggerButton, ButtonID.PressActionSuperior);
							ApplyXRMapping(_left, _xrLeft, CommonUsages.primaryButton, ButtonID.PressActionInferior);
							ApplyXRMapping(_left, _xrLeft, CommonUsages.secondaryButton, ButtonID.ShortcutY);
							ApplyXRMapping(_left, _xrLeft, CommonUsages.menuButton, ButtonID.Start);
							ApplyXRMappingFromAxis(_left, _xrLeft, CommonUsages.primary2DAxis, ButtonID.Teleport, true, false, 0.7f);
							break;
						case Mapping.TABLEAU:
							// Mouse button 3 and Tab both feed Run, and Run's release swaps hands
							// as in INTERACHAT.
							ApplyInputMapping(_right, KeyCode.Mouse3, ButtonID.Run);
							ApplyInputMapping(_right, KeyCode.Tab, ButtonID.Run);
							ApplyInputMapping(_left, KeyCode.Mouse3, ButtonID.Run);
							ApplyInputMapping(_left, KeyCode.Tab, ButtonID.Run);
							if (_right.buttonUp.Contains(ButtonID.Run) || _left.buttonUp.Contains(ButtonID.Run))
							{
								if (right.active && left.active)
								{
									left.active = false;
								}
								else
								{
									right.active = !right.active;
									left.active = !left.active;
									NotifyManager.SendMessage(this, "user_hand_switch");
								}
							}

							ApplyMouseButtonMapping(_right, 0, 			ButtonID.PressActionSuperior);
							ApplyMouseButtonMapping(_right, 2, 			ButtonID.PressActionInferior);
							ApplyMouseButtonMapping(_right, 1, 			ButtonID.Teleport);
							ApplyMouseButtonMapping(_left, 0, 			ButtonID.PressActionSuperior);
							ApplyMouseButtonMapping(_left, 2, 			ButtonID.PressActionInferior);
							ApplyMouseButtonMapping(_left, 1, 			ButtonID.Teleport);
							// Mouse button 4 feeds MenuModifier on both hands.
							ApplyInputMapping(_right, KeyCode.Mouse4, ButtonID.MenuModifier);
							ApplyInputMapping(_left, KeyCode.Mouse4, ButtonID.MenuModifier);
						break;

						case Mapping.ORKIDEA_ONLY_RIGHT:
							ApplyInputMapping(_right, KeyCode.Mouse3, ButtonID.Run);
							ApplyInputMapping(_right, KeyCode.Tab, ButtonID.Run);
							ApplyInputMapping(_left, KeyCode.Mouse3, ButtonID.Run);
							ApplyInputMapping(_left, KeyCode.Tab, ButtonID.Run);

							// The same keyboard and mouse axis handling as INTERACHAT, including
							// the shadowing left float and the padVertical overwrite.
							if (!_right.lockedAxis && !_left.lockedAxis)
							{
								if (!altControl)
								{
									_right.axisHorizontal 		= GetAxis("[XR]Horizontal", 0);
									_right.axisVertical 		= GetAxis("[XR]Vertical", 0);
									_right.padVertical	= Input.GetAxis("[XR]Mouse ScrollWheel");
								}
								else
								{
									_right.axisHorizontal 		= Mathf.Lerp(_right.axisHorizontal, 0.0f, compensation);
									_right.axisVertical 	= Mathf.Lerp(_right.axisVertical, 0.0f, compensation);
									_right.padVertical	= Mathf.Lerp(_right.padVertical, 0.0f, compensation);
								}
								if (altControl)
								{		
									_left.axisHorizontal 		= GetAxis("[XR]Horizontal", 0);
									_left.axisVertical 		= GetAxis("[XR]Vertical", 0);
									_left.padVertical	= Input.GetAxis("[XR]Mouse ScrollWheel");
								}
								else
								{
									_left.axisHorizontal 		= Mathf.Lerp(_left.axisHorizontal, 0.0f, compensation);
									_left.axisVertical 		= Mathf.Lerp(_left.axisVertical, 0.0f, compensation);
									_left.padVertical	= Mathf.Lerp(_left.padVertical, 0.0f, compensation);
								}

								// Left axis trigger
								float leftTrig = 0f;
								if (Input.GetKey(KeyCode.U))
									leftTrig+= 1f;
								_left.axisTrigger = Mathf.Lerp(_left.axisTrigger, leftTrig, compensation);

								// Right axis trigger
								float rightTrig = 0f;
								if (Input.GetKey(KeyCode.O))
									rightTrig+= 1f;
								_right.axisTrigger = Mathf.Lerp(_right.axisTrigger, rightTrig, compensation);

								//alt + left axis right
								float left = 0f;
								if (Input.GetKey(KeyCode.J))
									left-= 1f;
								if (Input.GetKey(KeyCode.L))
									left+= 1f;
								_left.padHorizontal 		= Mathf.Lerp(_left.padHorizontal, left, compensation);

								//alt + left axis forward
								float forward = 0f;
								if (Input.GetKey(KeyCode.I))
									forward+= 1f;
								if (Input.GetKey(KeyCode.K))
									forward-= 1f;
								_left.padVertical 		= Mathf.Lerp(_left.padVertical, forward, compensation);
							}

							// Here the hand swap runs after the axes, from Run state mapped at the
							// top of this branch.
							if (_right.buttonUp.Contains(ButtonID.Run) || _left.buttonUp.Contains(ButtonID.Run))
							{
								if (right.active && left.active)
								{
									left.active = false;
								}
								else
								{
									right.active = !right.active;
									left.active = !left.active;
									NotifyManager.SendMessage(this, "user_hand_switch");
								}
							}

							ApplyMouseButtonMapping(_right, 0, 			ButtonID.PressActionSuperior);
							ApplyMouseButtonMapping(_right, 2, 			ButtonID.PressActionInferior);
							ApplyMouseButtonMapping(_right, 1, 			ButtonID.MenuModifier);
							ApplyInputMapping(_right, KeyCode.T, 		ButtonID.Teleport);
							ApplyMouseButtonMapping(_left, 0, 			ButtonID.PressActionSuperior);
							ApplyMouseButtonMapping(_left, 2, 			ButtonID.PressActionInferior);
							ApplyMouseButtonMapping(_left, 1, 			ButtonID.MenuModifier);
							ApplyInputMapping(_left, KeyCode.T, 		ButtonID.Teleport);
						break;
					}

					// Called after every ButtonMap call of the frame, so it sees the complete
					// sets.
					_right.PostUpdate();
					_left.PostUpdate();

					if(debugMapping)
					{
						DebugAxis("[XR]Horizontal", 0);
						DebugAxis("[XR]Vertical", 0);
						// Also logs the per-joystick axes for joysticks 1 and 2. Every name logged
						// must be defined in the input settings.
						for(int i = 1; i <= 2; i++)
						{
							DebugAxis("[XR]Horizontal", i);
							DebugAxis("[XR]Vertical", i);
							DebugAxis("[XR]HorizontalR", i);
							DebugAxis("[XR]VerticalR", i);
							DebugAxis("[XR]TriggerL", i);
							DebugAxis("[XR]TriggerR", i);
							DebugAxis("[XR]HorizontalP", i);
							DebugAxis("[XR]VerticalP", i);
						}
					}
				}
				else
				{
					// While locked, only the FR4_NIRVANA SwitchHand button is read.
					switch(mapping)
					{
						case Mapping.FR4_NIRVANA:
							{
								// Temporarily activates and unlocks the right controller so that
								// button 6 gets through, then restores both flags after
								// PostUpdate.
								bool save = _right.active;
								bool saveLockedButton = _right.lockedButton;
								_right.active = true;
								_right.lockedButton = false;

								ApplyJoystickButtonMapping(_right, 6, ButtonID.SwitchHand, _right.joystickID);

								_right.PostUpdate();

								_right.active = save;
								_right.lockedButton = saveLockedButton;
							}
							break;
						default:
							break;
					}
				}
				#endregion
			}
		}

		#region async replay management

		/// <summary>
		/// Tick of the last recorded frame applied, used to avoid applying the same frame twice.
		/// </summary>
		long lastReplayTime;
		/// <summary>
		/// Applies a loaded frame only when its tick is 0 or newer than the last one applied. If
		/// tick 5 was applied and the next frame still holds tick 5, only the down and up sets are
		/// cleared, so edges last one tick while pressed, long-press and double-down sets persist.
		/// </summary>
		public override void ReplayUpdateReplaying()
		{
			if(data.lastFrameLoaded)
			{
				if (data.tick == 0 || data.tick > lastReplayTime)
				{
					ReplayingControllerData(data.fd1.right, _right);
					ReplayingControllerData(data.fd1.left, _left);
					lastReplayTime = data.tick;
				}
				else
				{
					_right.buttonDown.Clear();
					_right.buttonUp.Clear();
					_left.buttonDown.Clear();
					_left.buttonUp.Clear();
				}
			}
		}

		/// <summary>
		/// Only the five button sets are transferred, each as a new ButtonSet assigned to the
		/// controller.
		/// </summary>
		private void ReplayingControllerData(ControllerInput.FrameData fd, ControllerInput controllerInput)
		{
			controllerInput.buttonDouble = new ButtonSet(fd.buttonDouble);
			controllerInput.buttonDown = new ButtonSet(fd.buttonDown);
			controllerInput.buttonPressed = new ButtonSet(fd.buttonPressed);
			controllerInput.buttonUp = new ButtonSet(fd.buttonUp);
			controllerInput.buttonLongPress = new ButtonSet(fd.buttonLongPress);
		}

		public override void ReplayUpdate()
		{
			DoUpdate();
		}

		/// <summary>
		/// Reused until data.SaveFrame returns true, then dropped so that the next call builds a
		/// new object.
		/// </summary>
		FrameData _frameDataCache;
		public override void SaveData(long tick, long subtick)
		{
			if(_frameDataCache == null)
				_frameDataCache = new FrameData();
				
			// Sets whose content has not changed keep their previous instances.
			SaveControllerData(_frameDataCache.right, _right);
			SaveControllerData(_frameDataCache.left, _left);
			if (data.SaveFrame(tick, subtick, _frameDataCache))
				_frameDataCache = null;
		}

		private void SaveControllerData(ControllerInput.FrameData fd, ControllerInput controllerInput)
		{
			// A set is replaced only when it is missing or its content differs. The new set is
			// built with ButtonIDComparer.
			if(fd.buttonDouble == null || !fd.buttonDouble.SetEquals(controllerInput.buttonDouble))
				fd.buttonDouble = new ButtonSet(controllerInput.buttonDouble, new ButtonIDComparer());
			if(fd.buttonDown == null || !fd.buttonDown.SetEquals(controllerInput.buttonDown))
				fd.buttonDown = new ButtonSet(controllerInput.buttonDown, new ButtonIDComparer());
			if(fd.buttonUp == null || !fd.buttonUp.SetEquals(controllerInput.buttonUp))
				fd.buttonUp = new ButtonSet(controllerInput.buttonUp, new ButtonIDComparer());
			if(fd.buttonPressed == null || !fd.buttonPressed.SetEquals(controllerInput.buttonPressed))
				fd.buttonPressed = new ButtonSet(controllerInput.buttonPressed, new ButtonIDComparer());
			if(fd.buttonLongPress == null || !fd.buttonLongPress.SetEquals(controllerInput.buttonLongPress))
				fd.buttonLongPress = new ButtonSet(controllerInput.buttonLongPress, new ButtonIDComparer());
		}
		

		public override void LoadData(long tick, long subtick, float ratio)
		{
			// Only loads the frame. ReplayUpdateReplaying applies it on its next call.
			data.LoadFrame(tick, subtick, ratio);
		}

		public override IReplayData replayData {
			get {
				return data as IReplayData;
			}
			set {
				// The as cast stores null for any other IReplayData type.
				data = value as ReplayData<FrameData>;
			}
		}

		/// <summary>
		/// Both sides of one recorded frame. Two FrameData instances are equal only when both the
		/// left and the right data are equal.
		/// </summary>
		class FrameData{
			public ControllerInput.FrameData left = new ControllerInput.FrameData();
			public ControllerInput.FrameData right = new ControllerInput.FrameData();

			public override bool Equals(System.Object obj)
			{
				bool isEqual = obj is FrameData;
				if(isEqual)
				{
					if(!left.Equals((obj as FrameData).left))
						isEqual = false;
					else if (! right.Equals((obj as FrameData).right))
						isEqual = false;
				}
				return isEqual;
			}

			public override int GetHashCode()
			{
				// Example: left hash 1 and right hash 2 give (91 + 1) × 7 + 2 = 646. Overflow
				// wraps in C#'s default unchecked context.
				return (13*7 + left.GetHashCode())*7 + right.GetHashCode();
			}

			public override string ToString()
			{
				return string.Format("Left {0} Right {1}", ReplayManager.prefix, left, right);
			}
		}

		ReplayData<FrameData> data = new ReplayData<FrameData>();
		#endregion

		/// <summary>
		/// Fetches, or creates, the ReplayManager singleton on every call.
		/// </summary>
		public ReplayManager.State GetReplayState(){
			return ReplayManager.GetOrCreateInstance().state;
		}

		private static ZALRAZO.Utils.Log.ILogger _logger;
		public static ZALRAZO.Utils.Log.ILogger logger{
			get{
				// Resolved lazily. If no ILogging implementation is registered, _logger stays null
				// and the lookup is tried again on the next access.
				if(_logger == null){
					ZALRAZO.Utils.Log.ILogging all = ZALRAZO.Utils.Implementator.Get<ZALRAZO.Utils.Log.ILogging>();
					if(all != null){
						_logger = all.Get("UnityLogger", "USER_INPUT");
					}
				}
				return _logger;
			}
		}

		/// <summary>
		/// Calls to this method, including evaluation of their arguments, are compiled out unless
		/// the DEBUG_USER_INPUT symbol is defined.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG_USER_INPUT")]
		public static void Log(string format, params object[] paramList) {
			logger.Info(format, paramList);
		}
	}
}
