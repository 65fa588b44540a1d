/*
 * Binds a native Tracking library. Connect registers a pose callback for an address, Disconnect
 * drops that address, and Update pumps the native side. Update calls TrackerUpdate at most once
 * per frame, so several Tracking components can call it every frame without extra pumps.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Cave
{
    public static class Tracker
    {
        /// <summary>
        /// Sequential layout makes marshalling pass the floats in their declared order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Position
        {
            public float x;
            public float y;
            public float z;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Rotation
        {
            public float x;
            public float y;
            public float z;
            public float w;
        }

        static int _lastUpdateFrameCount;

        const string __MODULE_PATH = "Tracking";

        [DllImport(__MODULE_PATH, EntryPoint = "TrackerConnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Connect(String address,
            [MarshalAs(UnmanagedType.FunctionPtr)] TrackingCallback fp);

        [DllImport(__MODULE_PATH, EntryPoint = "TrackerDisconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Disconnect(String address);

        [DllImport(__MODULE_PATH, EntryPoint = "TrackerCount", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Count();

        [DllImport(__MODULE_PATH, EntryPoint = "TrackerUpdate", CallingConvention = CallingConvention.Cdecl)]
        static extern void TrackerUpdate();

        [DllImport(__MODULE_PATH, EntryPoint = "AssignLogCallback", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AssignLogCallback([MarshalAs(UnmanagedType.FunctionPtr)] LogCallback fp);

        public static void Update()
        {
            // _lastUpdateFrameCount starts at 0, so nothing is pumped while Time.frameCount is
            // still 0.
            if (Time.frameCount > _lastUpdateFrameCount)
            {
                TrackerUpdate();
                _lastUpdateFrameCount = Time.frameCount;
            }
        }
    }
}
