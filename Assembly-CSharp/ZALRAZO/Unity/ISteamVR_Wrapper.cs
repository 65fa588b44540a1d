using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Every query takes a Side, so the left and right hands are always addressed separately.
    /// </summary>
    public interface ISteamVR_Wrapper : IGameObject
    {
        /// <summary>
        /// get press down boolean, use it with GetPressUp needed for hovering then just after clicking
        /// </summary>
        bool GetPressDown(VRSteam.Side side, VRSteam.ButtonID buttonID);

        /// <summary>
        /// get press boolean if hovering
        /// </summary>
        bool GetPress(VRSteam.Side side, VRSteam.ButtonID buttonID);

        /// <summary>
        /// get press up boolean, use it if after press down to be used after hovering : e.g. Color selection
        /// </summary>
        bool GetPressUp(VRSteam.Side side, VRSteam.ButtonID buttonID);

        /// <summary>
        /// get axis float used for an axis like joystick or trigger
        /// </summary>
        float GetAxis(VRSteam.Side side, VRSteam.ButtonID buttonID);

        /// <summary>
        /// trigger haptic feddback interface
        /// </summary>
        void HapticFeedback(VRSteam.Side side, float durationSeconds, float frequency, float amplitude);

        /// <summary>
        /// trigger haptic feedback interface with default parameters
        /// </summary>
        void HapticFeedback(VRSteam.Side side);

        /// <summary>
        /// true if hand is inside cameraRigTransform
        /// </summary>
        bool IsActive(VRSteam.Side side);

        /// <summary>
        /// fade wrapper
        /// </summary>
        void Fade(Color newColor, float duration, bool fadeOverlay = false);

        #region SteamVR_HandsManager
        /// <summary>
        /// These device details pass through from the hands manager.
        /// </summary>
        string trackingSystemName { get; }
        string modelNumber { get; }
        string serialNumber { get; }
        float secondsFromVsyncToPhotons { get; }
        float displayFrequency { get; }
        /// <summary>
        /// Maps a hand to its tracked device index, to be compared with right or left.
        /// </summary>
        int GetDeviceIndex(VRSteam.Side side);

        /// <summary>
        /// Device index of the right hand, matching what GetDeviceIndex returns for Side.Right.
        /// </summary>
        int right { get; }

        int left { get; }

        #endregion
    }
}
