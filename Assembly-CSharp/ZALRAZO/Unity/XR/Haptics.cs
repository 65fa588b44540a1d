/*
 * Turns pointer enter, pointer exit and input press into fixed haptic pulses on the given
 * controller, passing amplitude then duration: enter 0.1 for 0.3, exit a weaker 0.08 for 0.2,
 * press 0.1 for 0.1.
 */
namespace ZALRAZO.Unity.XR {
    public static class Haptics {
        const float __PRESSED_AMPLITUDE = 0.1f;
        const float __PRESSED_DURATION = 0.1f;
        const float __ENTER_AMPLITUDE = 0.1f;
        const float __ENTER_DURATION = 0.3f;
        const float __EXIT_AMPLITUDE = 0.08f;
        const float __EXIT_DURATION = 0.2f;

        public static void PointerEnterFeedback(IControllerInput controller) {
            controller.HapticFeedback(__ENTER_AMPLITUDE, __ENTER_DURATION);
        }

        public static void PointerExitFeedback(IControllerInput controller) {
            controller.HapticFeedback(__EXIT_AMPLITUDE, __EXIT_DURATION);
        }

        public static void InputDownFeedback(IControllerInput controller) {
            controller.HapticFeedback(__PRESSED_AMPLITUDE, __PRESSED_DURATION);
        }
    }

}
