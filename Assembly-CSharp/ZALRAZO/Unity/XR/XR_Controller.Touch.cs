/*
 * Animates the controller model used for the QuestAndRiftS type. Init stores the rest positions of
 * the A and B buttons and the grip. AnimateController pushes pressed buttons along local z,
 * rotates the trigger, slides the grip and tilts the joystick. The trigger and joystick angles are
 * absolute values rather than offsets from a stored pose.
 */
namespace ZALRAZO.Unity.XR
{
	using UnityEngine;
	using ZALRAZO.Core.Unity.Validator;

	public class TouchController : ControllerModelBase
	{
		public override UserBase.ControllerType controllerType => UserBase.ControllerType.QuestAndRiftS;

		/// <summary>
		/// Chooses the grip's slide direction along x and which of two base z angles the joystick
		/// uses.
		/// </summary>
		[SerializeField] private bool _buttonMovementPositive = true;

		[SerializeField][Required] private Transform _buttonA;
		[SerializeField][Required] private Transform _buttonB;
		private Vector3 _defaultPrimaryButtonPosition;
		private Vector3 _defaultSecondaryButtonPosition;
		private Vector3 _defaultGripPosition;

		/// <summary>
		/// Local z distance a pressed A or B button moves back from its rest z.
		/// </summary>
		private const float __BTN_PRESS_OFFSET = 0.1743f;

		[SerializeField][Required] private Transform _buttonJoystick;
		[SerializeField][Required] private Transform _buttonTriggerBis; // can be either the grip or the trigger depending on the hand.
		[SerializeField][Required] private Transform _buttonTriggerMain; // can be either the grip or the trigger depending on the hand.

		public override void Init(IControllerInput controllerInput)
		{
			base.Init(controllerInput);

			_defaultPrimaryButtonPosition = _buttonA.localPosition;
			_defaultSecondaryButtonPosition = _buttonB.localPosition;
			_defaultGripPosition = _buttonTriggerBis.localPosition;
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
					button = _buttonA;
					break;
				case ButtonID.Secondary:
					button = _buttonB;
					break;
				case ButtonID.PrimaryShared:
					button = _buttonA;
					break;
				case ButtonID.SecondaryShared:
					button = _buttonB;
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
			// Button A follows the TriggerBis input ID.
			bool primary = _input.IsButtonPressed (ButtonID.TriggerBis);
			Vector3 currentLocalPosition;
			if (primary)
			{
				currentLocalPosition = _buttonA.localPosition;
				// Only z is pushed in; x and y keep their current values.
				_buttonA.localPosition = new Vector3 (currentLocalPosition.x, currentLocalPosition.y, _defaultPrimaryButtonPosition.z - __BTN_PRESS_OFFSET);
			}
			else
			{
				_buttonA.localPosition = _defaultPrimaryButtonPosition;
			}

			bool secondary = _input.IsButtonPressed(_input.side == Side.Right ? ButtonID.Secondary : ButtonID.SecondaryShared);
			if (secondary)
			{
				currentLocalPosition = _buttonB.localPosition;
				_buttonB.localPosition = new Vector3 (currentLocalPosition.x, currentLocalPosition.y, _defaultSecondaryButtonPosition.z - __BTN_PRESS_OFFSET);
			}
			else
			{
				_buttonB.localPosition = _defaultSecondaryButtonPosition;
			}
		}

		private void MoveTriggers()
		{
			// The trigger goes from 349 degrees at axis 0 to 360 at axis 1 about x, with z fixed
			// at 180.
			_buttonTriggerMain.localEulerAngles =
				new Vector3(349f + _input.axisTrigger * 11f, 0, 180);

			int dir = _buttonMovementPositive ? 1 : -1;
			// The grip slides along x by half the axis value: an axis of 1 moves it 0.5 units,
			// toward +x or -x depending on dir.
			_buttonTriggerBis.localPosition =
					new Vector3(_defaultGripPosition.x + _input.axisGrip / 2f * dir, _defaultGripPosition.y, _defaultGripPosition.z);
		}

		private void MoveJoystick()
		{
			float vertical = _input.axisVertical * 17f;
			float horizontal = _input.axisHorizontal * 17f;

			// Both branches add 17 degrees per unit of axis; only the base z angle differs, 349.5
			// versus 169.5.
			if (!_buttonMovementPositive)
			{
				_buttonJoystick.localEulerAngles =
					new Vector3(0f, 90f + horizontal, 349.5f + vertical);
			}
			else
			{
				_buttonJoystick.localEulerAngles =
					new Vector3(0f, 90f + horizontal, 169.5f + vertical);
			}
				
		}
	}
}
