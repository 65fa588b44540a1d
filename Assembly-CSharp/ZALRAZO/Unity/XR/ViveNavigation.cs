/*
 * Puts OpenXRNavigation under a Vive menu entry, adding no behaviour.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Navigation/Vive")]
    public class ViveNavigation : OpenXRNavigation
    {}
}
