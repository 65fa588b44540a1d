/*
 * Describes one controller's input. It offers button sets for double, down, up, pressed and
 * long-press, and float axes for stick, trigger, grip and pad. It also carries swap info, settable
 * lock and pad-alt flags, an overlay button, a joystick id and haptics, while opposite links to
 * the other controller's IControllerInput.
 */
namespace ZALRAZO.Unity.XR
{
	public interface IControllerInput : ZALRAZO.Unity.IActivable
	{
		string name { get; }

		int pointerId { get; }

		IControllerInput opposite { get; }

		ButtonSet buttonDouble { get; }

		ButtonSet buttonDown { get; }

		ButtonSet buttonUp { get; }


		ButtonSet buttonPressed { get; }

		ButtonSet buttonLongPress { get; }


		float axisHorizontal { get; }

		float axisVertical { get; }

		float axisTrigger { get; }

		float axisGrip { get; }


		float padHorizontal { get; }

		float padVertical { get; }


		ZALRAZO.Unity.XR.Swapping.Info axisSwapResult { get; }


		bool padAltEnabled { get; set; }

		bool lockedPadAltSwitch { get; set; }

		ButtonID overlayButton { get; set; }

		int joystickID { get; set; }

		bool lockedButton { get; set; }

		bool lockedAxis { get; set; }


		/// <summary>
		/// There are two haptic overloads: one takes an explicit duration in seconds and an
		/// amplitude, and the other takes no arguments.
		/// </summary>
		void HapticFeedback(float durationSeconds, float amplitude);

		void HapticFeedback();
	}
}
