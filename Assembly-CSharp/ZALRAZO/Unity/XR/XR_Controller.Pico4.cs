/*
 * Animates the Pico 4 controller model from an IControllerInput. Init records each moving part's
 * rest pose, and AnimateController offsets the face buttons, rotates the trigger and grip by their
 * axes and tilts the joystick, always relative to those rest values. The rest values are only
 * recorded in Init, so it has to run before any animation. GetButton maps ButtonID values to the
 * model's transforms, with the shared IDs using the same primary and secondary buttons, and
 * returns null for IDs it does not list.
 */
namespace ZALRAZO.Unity.XR
{
	using UnityEngine;
	using ZALRAZO.Core.Unity.Validator;

	public class Pico4Controller : ControllerModelBase
	{
		public override UserBase.ControllerType controllerType => UserBase.ControllerType.Pico4;

		/// <summary>
		/// Sign of the press offset for the face buttons: true moves them up the local y axis,
		/// false moves them down.
		/// </summary>
		[SerializeField] private bool _buttonMovementPositive = true;

		[SerializeField][Required] private Transform _buttonPrimary;
		[SerializeField][Required] private Transform _buttonSecondary;
		[SerializeField][Required] private Transform _buttonHOME;
		[SerializeField][Required] private Transform _buttonJoystick;
		[SerializeField][Required] private Transform _buttonTriggerBis; // can be either the grip or the trigger depending on the hand.
		[SerializeField][Required] private Transform _buttonTriggerMain; // can be either the grip or the trigger depending on the hand.

		private Vector3 originalGrip;
		private Vector3 originalTrigger;
		private Vector3 originalJoystick;
		private float _originalPrimaryY;
		private float _originalSecondaryY;

		/// <summary>
		/// Local y distance a pressed face button moves from its rest height.
		/// </summary>
		private const float __BTN_PRESS_OFFSET = 0.00145f;
		/// <summary>
		/// Joystick tilt limit in degrees, also used as the scale from axis value to angle.
		/// </summary>
		private const float __JOYSTICK_CLAMP = 20f;

		public override void Init(IControllerInput controllerInput)
		{
			base.Init(controllerInput);

			originalGrip = _buttonTriggerBis.localEulerAngles;
			originalJoystick = _buttonJoystick.localEulerAngles;
			originalTrigger = _buttonTriggerMain.localEulerAngles;
			_originalPrimaryY = _buttonPrimary.localPosition.y;
			_originalSecondaryY = _buttonSecondary.localPosition.y;
		}

		public override Transform GetButton(ButtonID buttonID)
		{
			Transform button = null;
			switch (buttonID)
			{
				case ButtonID.TriggerMain:
					button = _buttonTriggerMain;
					break;
				case ButtonID.TriggerBis:
					button = _buttonTriggerBis;
					break;
				case ButtonID.Joystick:
					button = _buttonJoystick;
					break;
				case ButtonID.Primary:
					button = _buttonPrimary;
					break;
				case ButtonID.Secondary:
					button = _buttonSecondary;
					break;
				case ButtonID.PrimaryShared:
					button = _buttonPrimary;
					break;
				case ButtonID.SecondaryShared:
					button = _buttonSecondary;
					break;
			}
			return button;
		}

		protected override void AnimateController()
		{
			MoveButtons ();
			MoveTriggers ();
			MoveJoystick ();
		}

		private void MoveButtons()
		{
			// The primary face button is driven by the TriggerBis input ID.
			bool primary = _input.IsButtonPressed (ButtonID.TriggerBis);
			Vector3 currentLocalPosition;
			int dir = _buttonMovementPositive ? 1 : -1;

			if (primary)
			{
				currentLocalPosition = _buttonPrimary.localPosition;
				_buttonPrimary.localPosition = new Vector3 (currentLocalPosition.x, _originalPrimaryY + __BTN_PRESS_OFFSET * dir, currentLocalPosition.z);
			}
			else
			{
				currentLocalPosition = _buttonPrimary.localPosition;
				_buttonPrimary.localPosition = new Vector3 (currentLocalPosition.x, _originalPrimaryY, currentLocalPosition.z);
			}

			// The right hand reads Secondary and the left hand reads SecondaryShared.
			bool secondary = _input.IsButtonPressed(_input.side == Side.Right ? ButtonID.Secondary : ButtonID.SecondaryShared);
			if (secondary)
			{
				currentLocalPosition = _buttonSecondary.localPosition;
				_buttonSecondary.localPosition = new Vector3 (currentLocalPosition.x, _originalSecondaryY + __BTN_PRESS_OFFSET * dir, currentLocalPosition.z);
			}
			else
			{
				currentLocalPosition = _buttonSecondary.localPosition;
				_buttonSecondary.localPosition = new Vector3 (currentLocalPosition.x, _originalSecondaryY, currentLocalPosition.z);
			}
		}

		private void MoveTriggers()
		{
			float lerpedTrigger = _input.axisTrigger;
			// Rotates about x from the rest angles; an axis of 1 gives -15 degrees, and 0.5 gives
			// -7.5.
			lerpedTrigger *= -15;
			if (_buttonTriggerMain != null)
			{
				_buttonTriggerMain.localEulerAngles =
					new Vector3(lerpedTrigger, 0, 0) + originalTrigger;
			}

			float lerpedGrip = _input.axisGrip;
			// The grip rotates about y by 12 degrees per unit of axis from its rest angles.
			lerpedGrip *= 12;
			if (_buttonTriggerBis != null)
			{
				_buttonTriggerBis.localEulerAngles =
					new Vector3(0, lerpedGrip, 0) + originalGrip;
			}
		}

		private void MoveJoystick()
		{
			// The axis is scaled by 20, then clamped: 0.5 gives 10 degrees, and 1.2 would give 20.
			float right = Mathf.Clamp(_input.axisHorizontal * __JOYSTICK_CLAMP, -__JOYSTICK_CLAMP, __JOYSTICK_CLAMP);
			float forward = Mathf.Clamp(_input.axisVertical * __JOYSTICK_CLAMP, -__JOYSTICK_CLAMP, __JOYSTICK_CLAMP);


			if (_buttonJoystick != null)
			{
				// The left hand uses right for z and the right hand uses -right, so the two models
				// tilt as mirror images.
				_buttonJoystick.localEulerAngles = _input.side == Side.Left ?
					new Vector3(-forward, 0f, right) + originalJoystick :
					new Vector3(-forward, 0f, -right)  + originalJoystick;
			}
		}

	}
}
