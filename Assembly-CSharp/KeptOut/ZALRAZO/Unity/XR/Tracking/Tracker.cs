/*
 * Binds the native Tracking library with cdecl calls. Connect registers a callback for an address,
 * Disconnect drops it, Count and AssignLogCallback pass straight through, and Update runs the
 * private TrackerUpdate at most once per Unity frame. So several components calling Update in one
 * frame cause only one native update.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace ZALRAZO.Unity.XR.Tracking
{
    public static class Tracker
    {
        /**
         * 3 components for the position
         */
        [StructLayout(LayoutKind.Sequential)]
        public struct Position
        {
            public float x;
            public float y;
            public float z;
        };

        /**
         * 4 components for the rotation
         */
        [StructLayout(LayoutKind.Sequential)]
        public struct Rotation
        {
            public float x;
            public float y;
            public float z;
            public float w;
        };

        const string modulepath = "Tracking";

        /// <summary>
        /// The delegate is marshalled as a function pointer, so the caller must keep it referenced
        /// for as long as the native side may call it.
        /// </summary>
        [DllImport(modulepath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TrackerConnect")]
        public static extern int Connect(string address, [MarshalAs(UnmanagedType.FunctionPtr)] TrackingCallback fp);

        [DllImport(modulepath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TrackerDisconnect")]
        public static extern int Disconnect(string address);

        [DllImport(modulepath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TrackerCount")]
        public static extern int Count();

        [DllImport(modulepath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TrackerUpdate")]
        static extern void TrackerUpdate();

        [DllImport(modulepath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AssignLogCallback")]
        public static extern void AssignLogCallback([MarshalAs(UnmanagedType.FunctionPtr)] LogCallback fp);

        /// <summary>
        /// Starts at -1 so the first call runs, even on frame 0.
        /// </summary>
        private static int lastUpdateFrameCount = -1;

        public static void Update()
        {
            if (Time.frameCount > lastUpdateFrameCount)
            {
                TrackerUpdate();
                lastUpdateFrameCount = Time.frameCount;
            }
        }
    }
}
