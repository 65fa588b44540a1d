/*
 * A secondary interactive device on one hand. It copies click and grab settings from the user's
 * device on the same side. It raycasts and calls OnInteract only while that device is unchanged
 * since the last tick and is either destroyed or has no targets. Otherwise, or when not ready, it
 * clears its own targets. Its side comes from its own serialized field, and it attaches to
 * NotifyManager's active user during init.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Serialization;
using ZALRAZO.Core.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A Device for interact eith the targets
    /// </summary>
    [AddComponentMenu("ZALRAZO/Devices/Interactive (DeviceInteractive)")]
    public class DeviceInteractive : DeviceBase<ITargetInteractive>
    {
        public override void GenerateReplayId()
        {
            ApplyNewReplayId(string.Format("_0098_user-device-{0}-{1}", GetType().Name, name));
        }

        [Tooltip("Which side of the Hand has to be this device")] public Side side;

        private IUserDevice _previousDevice;

        public override OrderingLevel orderingLevel => (OrderingLevel)(-1);

        public override IEnumerator AsyncInit()
        {
            yield return null;

            // The serialized field hides the inherited side property. Copying it here gives GetRay
            // and input, which read the property, the right hand.
            base.side = side;
            activeUser = NotifyManager.instance.activeUser;

            yield return base.AsyncInit();
        }
        public override void ReplayUpdate()
        {
            if (targeterReady)
            {
                if (!targetLocked)
                {
                    var device = activeUser.GetDevice(side);            // Another device, not our
                    if (device != null)
                    {
                        device.click.CopyTo(click);                     // Configuration is given from the other device, only happen if a device is found.
                        device.grab.CopyTo(grab);
                    }

                    // When the other device changes, the first tick only clears targets and
                    // _previousDevice is updated. Raycasting resumes on the following tick.
                    if (device == _previousDevice)
                    {
                        if (!device.IsDestroyed() && !device.active)    // The device has been deactivated
                            ClearTargets();
                        else if (device.IsDestroyed() || device.activeTargets.Count == 0)
                        {
                            target = this.RaycastWith<ITargetInteractive>(null, true, false);
                            if (!target.IsDestroyed())
                                target.OnInteract(this);
                        }
                        else
                        {
                            ClearTargets();                             // The other device has targets, we have to skip it for now
                        }
                    }
                    else
                    {
                        ClearTargets();
                    }
                    _previousDevice = device;
                }
            }
            else
            {
                ClearTargets();
            }
        }
    }
}
