using UnityEngine;
using ZALRAZO.Unity.XR.Generic;

namespace ZALRAZO.Unity.XR {
    /// <summary>
    /// A device is in charge of allowing an interaction with the world for a XRUser. It does not take care of the input.
    /// 
    /// 	•	Device: x, y, z, distance, item, hand, *input, *output, highlighting material.
    /// 
    /// 	•	Events: Activate (button X), Enter (enter item), Leave (leave item), OnInput ...
    /// 
    /// A Device is in charge of providing a way to interact with the world.
    /// We shall keep the x, y, z, distance, item, hand, highlighting material.
    /// input and output might be kept into a sub-device (input device controler, image visualization device (on-screen or 3D?)) - for now not clear.
    /// </summary>
    [AddComponentMenu("ZALRAZO/Devices/Device with Unity Events (DeviceDefaultEvent)")]
    public class DeviceDefaultEvent : DeviceBaseEvent<ITargetDefault> {

    }
}
