using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Spécificités de navigation Rift
    /// </summary>
    [AddComponentMenu("ZALRAZO/Navigation/Rift")]
    public class RiftNavigation : HeadsetNavigation
    {
    }
}
