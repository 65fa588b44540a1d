/*
 * Mountpoint with unchanged base behaviour, placed in the 111_MOUNTPOINTS async-init family.
 */
using System;

namespace ZALRAZO.Unity.XR.Mountpoint
{
    [Serializable]
    public class MountpointDefault : MountpointBase
    {
        public override string asyncInitFamily
        {
            get
            {
                return "111_MOUNTPOINTS";
            }
        }
    }
}
