/*
 * Offers HeadsetNavigation under its own name in the Add Component menu, adding no behavior of its
 * own.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Navigation/Vive")]
    public class ViveNavigation : HeadsetNavigation
    {

    }
}
