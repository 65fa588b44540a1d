/*
 * A device with no reach. Click and grab radius and distance are zeroed before base init, and
 * every ready tick hides that side's grab and ray visuals and clears targets before running the
 * base update.
 */
using System.Collections;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// A device that does nothing.
	/// </summary>
	[AddComponentMenu("ZALRAZO/Devices/Empty (DeviceEmpty)")]
	public class DeviceEmpty : DeviceBase<ITargetInteractive>
    {
        public override IEnumerator AsyncInit()
        {
			click.radius = 0;
			click.distance = 0;
			grab.radius = 0;
			grab.distance = 0;
			yield return base.AsyncInit();
		}

        public override void ReplayUpdate()
        {
			if (targeterReady)
			{
				activeUser.SetGrabVisible(side, false);
				activeUser.SetRayVisible(side, false);
				ClearTargets();
			}
			base.ReplayUpdate();
		}
	}
}
