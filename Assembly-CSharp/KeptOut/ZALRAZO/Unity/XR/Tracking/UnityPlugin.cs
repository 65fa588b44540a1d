using System.Runtime.InteropServices;

namespace ZALRAZO.Unity.XR.Tracking
{
    /// <summary>
    /// Delegate declaration taken to forward log calls from the plugin to the unity log
    /// </summary>
    /// <param name="text"></param>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void LogCallback(string text);

    /// <summary>
    /// Delegate to execute when a tracking update is emitted by a tracker
    /// </summary>
    /// <param name="position">the tracking position of the selected receicer</param>
    /// <param name="rotation">the tracking rotation of the selected receiver</param>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int TrackingCallback(Tracker.Position position, Tracker.Rotation rotation);
}
