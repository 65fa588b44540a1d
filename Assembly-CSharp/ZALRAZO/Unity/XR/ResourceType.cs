/*
 * Byte-backed resource kinds; Document is implicit and follows Website as 5.
 */
using System;
using Object=UnityEngine.Object;
using Type=System.Type;

namespace ZALRAZO.Unity.XR
{
    public enum ResourceType : byte
    {
        Unknown = 0,
        Video = 1,
        Documentation = 2,
        Audio = 3,
        Website = 4,
        Document,
    }
}
