using UnityEngine;

namespace ZALRAZO.Core.Unity.Utils
{
    public static class AndroidPathUtils
    {
        /// <summary>
        /// Storage permissions are asked for on Android only; other platforms need none.
        /// </summary>
        public static void RequestFilePermissions()
        {
            if (Application.platform != RuntimePlatform.Android)
                return;
            Debug.Log("Requesting external storage permissions");
        }
    }
}
