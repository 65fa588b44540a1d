/*
 * Declares Cdecl-convention P/Invoke entry points into a native library named StereoActivator,
 * callable as static methods without an instance; the MonoBehaviour itself does no per-frame work.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace ZALRAZO.Launcher
{
    public class StereoActivator : MonoBehaviour
    {
        /// <summary>
        /// The runtime appends the platform's library extension, such as .dll on Windows, when
        /// resolving this name.
        /// </summary>
        const string modulepath = "StereoActivator";

        // Update is called once per frame
        void Update()
        {

        }


        [DllImport(modulepath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NvApiWrapper_Initialize();

        [DllImport(modulepath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NvApiWrapper_Unload();

        [DllImport(modulepath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NvApiWrapper_Stereo_Enable();

        [DllImport(modulepath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NvApiWrapper_Stereo_Disable();

        [DllImport(modulepath, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetupGlutDisplayMode();

    }
}
