using ZALRAZO.Unity.XR.Generic;
using ZALRAZO.Unity.XR.Highlight;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Basic implementation of device with some Unity Event acording to ButtonState's, which handle target events DefaultEvents
    /// </summary>
    [AddComponentMenu("ZALRAZO/Devices/Device with Unity Events (DeviceDefaultEvent)")]
    public class DeviceDefaultEvent : DeviceBaseEvent<ITargetDefault>
    {
    }
}
