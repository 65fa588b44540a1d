// Stand-in for Unity's UnityEngine.SubsystemManager: no XR runtime, so no subsystem instance.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class SubsystemManager
	{
		public static void GetInstances<T>(List<T> instances) => instances.Clear();
	}
}
