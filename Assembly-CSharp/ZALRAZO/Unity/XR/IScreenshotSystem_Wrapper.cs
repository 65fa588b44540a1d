/*
 * Contract for a screenshot wrapper that switches the avatar by an integer gender code and takes
 * captures, each of which returns a string.
 */
using UnityEngine;
using UnityEngine.Events;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Wrapper interface for ScreenshotSystem.
    /// </summary>
    public interface IScreenshotSystem_Wrapper : IGameObject
    {
        #region Properties
        string filenamePrefix { get; }
        #endregion

        #region Methods
        void SwitchAvatar(int gender);
        string TakeScreenshot(bool activityScreenshot = false);
        #endregion
    }
}
