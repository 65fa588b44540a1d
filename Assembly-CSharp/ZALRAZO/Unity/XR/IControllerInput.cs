/*
 * Declares per-hand controller input: a name, pointer id, side and opposite controller, read-only
 * axis and pad values, and lock and alternate-pad flags. It also declares queries for button down,
 * pressed and up states, and an axis value per ButtonID. Update methods take button states and
 * axis values per ButtonID.
 */
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Unity.XR.Swapping;

namespace ZALRAZO.Unity.XR
{
    public interface IControllerInput : IActivable
    {
        string name { get; }

        int pointerId { get; }

        Side side { get; }
        IControllerInput opposite { get; }

        float axisHorizontal { get; }
        float axisVertical { get; }

        float axisTrigger { get; }
        float axisGrip { get; }

        float padHorizontal { get; }
        float padVertical { get; }

        Info axisSwapResult { get; }

        bool padAltEnabled { get; set; }

        bool lockedPadAltSwitch { get; set; }

        ButtonID overlayButton { get; set; }

        int joystickID { get; set; }

        bool lockedButton { get; set; }

        bool lockedAxis { get; set; }

        bool IsButtonDown(ButtonID buttonID);

        bool IsButtonPressed(ButtonID buttonID);

        bool IsButtonUp(ButtonID buttonID);

        float GetAxisValue(ButtonID buttonID);

        /// <summary>
        /// Takes all three button states for one ButtonID in a single call.
        /// </summary>
        void UpdateButtonValues(ButtonID buttonID, bool isDown, bool isPressed, bool isUp);

        void UpdateAxisValue(ButtonID buttonID, float value);

        /// <summary>
        /// frequency defaults to 0. The parameterless overload below takes no duration or
        /// amplitude.
        /// </summary>
        void HapticFeedback(float durationSeconds, float amplitude, float frequency = 0);

        void HapticFeedback();
    }
}
