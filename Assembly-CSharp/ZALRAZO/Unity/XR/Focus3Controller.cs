/*
 * Animates a Focus 3 controller model by moving each part between two inspector-placed marker
 * transforms. Buttons snap between rest and pressed poses, while the trigger and grip are
 * interpolated by their analog axes, and the joystick tilts in proportion to the stick axes.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public class Focus3Controller : ControllerModelBase
	{
		#region InputTransform

		/// <summary>
		/// Pairs a moving part with its rest pose (min) and its fully pressed pose (max).
		/// </summary>
		[System.Serializable]
		private class InputTransform
		{
			public Transform max;
			public Transform min;
			public Transform transform;
		}

		#endregion

		#region Properties
		
		[SerializeField]
		private InputTransform _menuBtn;
		
		[SerializeField]
		private InputTransform _primaryBtn;
		
		[SerializeField]
		private InputTransform _grab;
		
		[SerializeField]
		private InputTransform _joystick;
		
		[SerializeField]
		private InputTransform _trigger;
		
		[SerializeField]
		private InputTransform _secondaryBtn;

		public override UserBase.ControllerType controllerType
		{
			get { return UserBase.ControllerType.Focus3; }
		}

		#endregion

		#region Methods
		
		/// <summary>
		/// Unlisted IDs return null.
		/// </summary>
		public override Transform GetButton(ButtonID buttonID)
		{
			Transform result = null;

			switch (buttonID)
			{
				case ButtonID.Trigger:
					result = _trigger.transform;
					break;
				case ButtonID.Grab:
					result = _grab.transform;
					break;
				case ButtonID.Thumbstick:
					result = _joystick.transform;
					break;
				case ButtonID.PrimaryButton:
					result = _primaryBtn.transform;
					break;
				case ButtonID.PrimaryTouch:
					result = _primaryBtn.transform;
					break;
				case ButtonID.SecondaryButton:
					result = _secondaryBtn.transform;
					break;
				case ButtonID.SecondaryTouch:
					result = _secondaryBtn.transform;
					break;
			}

			return result;
		}

		protected override void AnimateController()
		{
			MoveButtons();
			MoveTriggers();
			MoveJoystick();
		}

		private void MoveButtons()
		{
			_primaryBtn.transform.localPosition = _input.IsButtonPressed(ButtonID.PrimaryButton)
				? _primaryBtn.max.localPosition
				: _primaryBtn.min.localPosition;
            
			// A left-hand controller reads SecondaryButton, while a right-hand one reads
			// SecondaryTouch.
			_secondaryBtn.transform.localPosition = _input.IsButtonPressed(_input.side == Side.Left ? ButtonID.SecondaryButton : ButtonID.SecondaryTouch)
				? _secondaryBtn.max.localPosition
				: _secondaryBtn.min.localPosition;
		}

		private void MoveTriggers()
		{
			// Vector3.Lerp clamps t to 0..1, so an axis of 0.25 places the part a quarter of the
			// way from min to max.
			_trigger.transform.localEulerAngles = Vector3.Lerp(_trigger.min.localEulerAngles, _trigger.max.localEulerAngles, _input.axisTrigger);
			_grab.transform.localPosition = Vector3.Lerp(_grab.min.localPosition, _grab.max.localPosition, _input.axisGrip);
		}

		private void MoveJoystick()
		{
			// Each unit of axis gives 12 degrees of tilt, with no clamping, unlike the Cosmos
			// model.
			var horizontal = _input.axisHorizontal * 12f;
			var vertical = _input.axisVertical * 12f;

			// Horizontal input turns about y here, whereas the Cosmos model uses z.
			_joystick.transform.localEulerAngles = new Vector3(-vertical, horizontal, 0f);
		}
		
		#endregion
	}
}
