/*
 * ScriptableObject holding the XRUser that XRPlayer reads at Awake to choose its user prefab.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class XRSettings : ScriptableObject
    {
        public XRUser user;
    }
}
