/*
 * Animates a Cosmos controller model from live input: buttons dip by a fixed depth while pressed,
 * the trigger rotates, the grip slides and the joystick tilts. Init records the rest positions of
 * the moving parts, and every later pose is computed from those recorded values.
 */
using ZALRAZO.Core.Unity.Validator;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public class CosmosController : ControllerModelBase
	{
		#region Consts

		/// <summary>
		/// Local downward travel on y for a pressed button.
		/// </summary>
		private const float __BTN_PRESS_OFFSET = 0.00145f;
		/// <summary>
		/// Maximum joystick tilt in degrees on either axis.
		/// </summary>
		private const float __JOYSTICK_CLAMP = 20f;
		#endregion

		#region Properties
		
		[SerializeField]
		[Required]
		private Transform _aButton;
        Vector3 _aUp;

		[SerializeField]
		[Required]
		private Transform _bButton;
        Vector3 _bUp;

		[SerializeField]
		[Required]
		private Transform _cButton;
        Vector3 _cUp;
        
		[SerializeField]
		[Required]
		private Transform _gripCosmos;
        private Vector3 _gripCosmosUp;

		[SerializeField]
		[Required]
		private Transform _r2;

		[SerializeField]
		[Required]
		private Transform _joystick;
        
		/// <summary>
		/// Chooses the sign of the grip's sideways slide, which may differ between left and right
		/// models.
		/// </summary>
		[SerializeField]
		private bool _buttonMovementPositive = true;
		
		public override UserBase.ControllerType controllerType
		{
			get { return UserBase.ControllerType.Cosmos; }
		}

		#endregion

		#region Methods
		
		public override void Init(IControllerInput controllerInput)
		{
			base.Init(controllerInput);
			
			// Rest poses must be captured here before the first update, since MoveButtons restores
			// them when buttons are released.
			_aUp = _aButton.localPosition;
			_bUp = _bButton.localPosition;
			_cUp = _cButton.localPosition;
			_gripCosmosUp = _gripCosmos.localPosition;
		}
		
		public override Transform GetButton(ButtonID buttonID)
		{
			Transform result = null;

			switch (buttonID)
			{
				case ButtonID.Trigger:
					result = _r2;
					break;
				case ButtonID.Grab:
					// Grab and both primary IDs all map to the A button. Unlisted IDs such as
					// Thumbstick return null.
					result = _aButton;
					break;
				case ButtonID.PrimaryButton:
					result = _aButton;
					break;
				case ButtonID.PrimaryTouch:
					result = _aButton;
					break;
				case ButtonID.SecondaryButton:
					result = _bButton;
					break;
				case ButtonID.SecondaryTouch:
					result = _bButton;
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
			var pos = _aButton.localPosition;
			// The A button follows the Grab input rather than the primary button.
			if (_input.IsButtonPressed(ButtonID.Grab))
				_aButton.localPosition = new Vector3(pos.x, _aUp.y - __BTN_PRESS_OFFSET, pos.z);
			else
				_aButton.localPosition = _aUp;
            
			pos = _bButton.localPosition;
			// A left-hand controller reads SecondaryButton, while a right-hand one reads
			// SecondaryTouch.
			if (_input.IsButtonPressed(_input.side == Side.Left ? ButtonID.SecondaryButton : ButtonID.SecondaryTouch))
				_bButton.localPosition = new Vector3(pos.x, _bUp.y - __BTN_PRESS_OFFSET, pos.z);
			else
				_bButton.localPosition = _bUp;
		}

		private void MoveTriggers()
		{
			var grabDirection = _buttonMovementPositive ? 1 : -1;
			
			// A fully pulled trigger (axis 1) rotates to -3 degrees about x.
			_r2.localEulerAngles = new Vector3(_input.axisTrigger * -3f, 0f, 0f);
			
			// For example, axisGrip 0.5 with positive direction places the grip at x = 0.00125,
			// while y and z stay at rest.
			_gripCosmos.localPosition = new Vector3(_input.axisGrip * 0.0025f * grabDirection, _gripCosmosUp.y, _gripCosmosUp.z);
		}

		private void MoveJoystick()
		{
			// An axis of 0.5 tilts 10 degrees, and any value past ±1 is held at ±20.
			var horizontal = Mathf.Clamp(_input.axisHorizontal * __JOYSTICK_CLAMP, -__JOYSTICK_CLAMP, __JOYSTICK_CLAMP);
			var vertical = Mathf.Clamp(_input.axisVertical * __JOYSTICK_CLAMP, -__JOYSTICK_CLAMP, __JOYSTICK_CLAMP);

			_joystick.localEulerAngles = new Vector3(-vertical, 0f, horizontal);
		}
		
		#endregion
	}
}
