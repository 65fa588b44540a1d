// Stand-in for Unity's XR tracking (XRNode, XRNodeState, InputTracking, XRInputSubsystem, XRSettings): no headset, so no node is tracked.
using System.Collections.Generic;

namespace UnityEngine.XR
{
	public enum XRNode { Head = 3, LeftHand = 4, RightHand = 5 }

	public struct XRNodeState
	{
		public XRNode nodeType { get; set; }
		public bool TryGetPosition(out Vector3 position) { position = default; return false; }
		public bool TryGetRotation(out Quaternion rotation) { rotation = default; return false; }
	}

	public static class InputTracking
	{
		public static void GetNodeStates(List<XRNodeState> nodeStates) => nodeStates.Clear();
	}

	public enum TrackingOriginModeFlags { Floor = 2 }

	public class XRInputSubsystem
	{
		public bool TrySetTrackingOriginMode(TrackingOriginModeFlags origin) => false;
	}

	public static class XRSettings
	{
		public static bool showDeviceView { get; set; } = true;
	}
}
