using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// This component helps to track the controller calibration.
    /// To do that, viewers will need to view the output file.
    /// </summary>
    public class DebugLogXR : MonoBehaviour
    {
        #region METHODS

        /// <summary>
        /// This, if the Debug compilation is defined, logs the active user GameObject
        /// </summary>
        /// <param name="user">The <see cref="IUser"/> to check</param>
        [Conditional("DEBUG_LEVEL_LOG")]
        public void User(IUser user)
            {
            // The Conditional attribute removes every call unless DEBUG_LEVEL_LOG is defined, so
            // arguments are not even evaluated.
            Debug.Log(user.gameObject, this);
            }

        /// <summary>
        /// This, if the Debug compilation is defined, logs the controller GameObject
        /// </summary>
        /// <param name="device">The <see cref="IUserDevice"/> to check</param>
        [Conditional("DEBUG_LEVEL_LOG")]
        public void Device(IUserDevice device)
            {
            // Logs the device GameObject with this component as the context object.
            Debug.Log(device.gameObject, this);
            }

        #endregion
        }
}
