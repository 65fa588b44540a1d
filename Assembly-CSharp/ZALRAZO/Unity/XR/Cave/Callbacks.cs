/*
 * Cdecl callback signatures for native code: one receives log text marshalled as an ANSI C string,
 * the other a tracker position and rotation and returns an int.
 */
using System.Runtime.InteropServices;
using ZALRAZO.Unity.XR.Cave;
using UnityEngine;
using UnityEngine.Events;

namespace ZALRAZO.Unity.XR.Cave {
  [UnmanagedFunctionPointer ( CallingConvention.Cdecl )]
  public delegate void LogCallback (
      [MarshalAs ( UnmanagedType.LPStr )] string text
  );

  [UnmanagedFunctionPointer ( CallingConvention.Cdecl )]
  public delegate int TrackingCallback (
      Tracker.Position position,
      Tracker.Rotation rotation
  );
}
