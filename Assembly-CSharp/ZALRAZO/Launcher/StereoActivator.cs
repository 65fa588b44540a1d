/*
 * Declares entry points of a native library named "StereoActivator" so managed code can call them,
 * all with the cdecl calling convention; the MonoBehaviour itself does nothing per frame.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace ZALRAZO.Launcher
{
	public class StereoActivator : MonoBehaviour
	{
        const string modulepath = "StereoActivator";

        /// <summary>
        /// The library is resolved on the first call to any of these, so a missing library shows up
        /// as a DllNotFoundException at that call.
        /// </summary>
        [DllImport(modulepath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NvApiWrapper_Initialize();

        [DllImport(modulepath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NvApiWrapper_Unload();

        [DllImport(modulepath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NvApiWrapper_Stereo_Enable();

        [DllImport(modulepath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NvApiWrapper_Stereo_Disable();

        /// <summary>
        /// Without a MarshalAs attribute, this bool return is marshalled as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(modulepath, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetupGlutDisplayMode();

        void Update()
        {
        }
    }
}
