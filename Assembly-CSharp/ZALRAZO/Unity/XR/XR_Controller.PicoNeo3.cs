/*
 * Animates the Pico Neo 3 controller model from controller input. Init stores the face buttons'
 * rest positions, and each AnimateController call moves pressed buttons to a fixed local height,
 * sets the trigger and grip angles from their axes and tilts the joystick. The trigger and
 * joystick angles are set absolutely, not added to a stored rest pose.
 */
namespace ZALRAZO.Unity.XR
{
	using UnityEngine;
	using ZALRAZO.Core.Unity.Validator;

	public class PicoNeo3Controller : ControllerModelBase
	{
		public override UserBase.ControllerType controllerType => UserBase.ControllerType.PicoNeo3;

		[SerializeField] private bool _buttonMovementPositive = true;

		/// <summary>
		/// Absolute local y of a pressed face button, not an offset from its rest height.
		/// </summary>
		private const float __DOWN_BUTTON_OFFSET = 0.02255f;
		[SerializeField][Required] private Transform _buttonPrimary;
		private Vector3 _primaryUp;
		[SerializeField][Required] private Transform _buttonSecondary;
		private Vector3 _secondaryUp;

		[SerializeField][Required] private Transform _grip;
		[SerializeField][Required] private Transform _trigger;
		[SerializeField][Required] private Transform _joystick;

		public override void Init(IControllerInput controllerInput)
		{
			base.Init(controllerInput);

			_primaryUp = _buttonPrimary.localPosition;
			_secondaryUp = _buttonSecondary.localPosition;
		}

		public override Transform GetButton(ButtonID buttonID)
		{
			Transform button = null;

			switch (buttonID)
			{
			case ButtonID.TriggerMain:
				button = _trigger;
				break;
			case ButtonID.TriggerBis:
				// TriggerBis maps to the secondary button transform.
				button = _buttonSecondary;
				break;
			case ButtonID.Joystick:
				button = _joystick;
				break;
			case ButtonID.Primary:
			case ButtonID.PrimaryShared:
				button = _buttonPrimary;
				break;
			case ButtonID.Secondary:
			case ButtonID.SecondaryShared:
				button = _buttonSecondary;
				break;
			}

		return button;
	}

		protected override void AnimateController()
		{
			MoveButtons();
			MoveTriggers();
			MoveJoystick();
		}

		private void MoveButtons()
		{
			bool primary = _input.IsButtonPressed(ButtonID.TriggerBis);
			bool secondary = _input.IsButtonPressed(_input.side == Side.Left ? ButtonID.SecondaryShared : ButtonID.Secondary);
			
			// A pressed button keeps its x and z, while a released one gets its whole rest
			// position back.
			_buttonPrimary.localPosition = primary ? new Vector3(_buttonPrimary.localPosition.x, __DOWN_BUTTON_OFFSET, _buttonPrimary.localPosition.z) : _primaryUp;
			_buttonSecondary.localPosition = secondary ? new Vector3(_buttonSecondary.localPosition.x, __DOWN_BUTTON_OFFSET, _buttonSecondary.localPosition.z) : _secondaryUp;
		}

		private void MoveTriggers()
		{

			_trigger.localEulerAngles = new Vector3(19f * _input.axisTrigger, 0f, 0f);
			int dir = _buttonMovementPositive ? 1 : -1;
			// The grip keeps its current x angle; y is 12.5 degrees per unit of axis, signed by
			// _buttonMovementPositive.
			_grip.localEulerAngles = new Vector3(_grip.localEulerAngles.x, 12.5f * _input.axisGrip * dir, 0f);
		}

		private void MoveJoystick()
		{
			float right = _input.axisHorizontal * 20f;
			float forward = _input.axisVertical * 20f;

			// 20 degrees per unit of axis with no clamp, so a forward axis of 0.5 gives 10 degrees
			// about x.
			_joystick.localEulerAngles = new Vector3(forward, 0f, -right);
		}
	}
}
