/*
 * Groups the controller side and button identifiers that the SteamVR wrapper's press, axis and
 * haptic calls take as arguments.
 */
namespace ZALRAZO.Unity
{
    using UnityEngine;

    // @cond -> warning doxygen removal

    public static class VRSteam
    {
        public enum Side { Left = 0, Right = 1 };

        public enum ButtonID
        {
            /// <summary>
            /// None = 0 is also the default value of an unassigned ButtonID field.
            /// </summary>
            None = 0,
            Action = 1,
            Release = 2,
            Restart = 3,
            HeightModifier = 4,
            RestartModifier1 = 5,
            RestartModifier2 = 6,
            Calibration = 7,
            Exit = 8,
            ExitModifier1 = 9,
            ExitModifier2 = 10,
            Teleport = 11,
            /// <summary>
            ///  Oculus only
            /// </summary>
            A,
            /// <summary>
            ///  Oculus only
            /// </summary>
            B,
            /// <summary>
            /// Oculus only
            /// </summary>
            X,
            /// <summary>
            /// Oculus only
            /// </summary>
            Y,
            /// <summary>
            /// Members after Teleport = 11 take implicit values: A is 12, Y is 15, so Start is 16
            /// and Pan is 25; inserting a member shifts every later number.
            /// </summary>
            Start,
            AxisHorizontal,
            AxisVertical,
            AxisTrigger,
            AxisGrip,
            PadHorizontal,
            PadVertical,
            Swap,
            Switch,
            Pan
        }
    }

    // @endcond
}
