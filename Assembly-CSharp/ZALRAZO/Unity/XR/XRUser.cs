/*
 * Platform or runtime variants of the user, numbered 0 to 4.
 */
using System;
using Object=UnityEngine.Object;
using Type=System.Type;

namespace ZALRAZO.Unity.XR
{
    public enum XRUser
    {
        Classic = 0,
        OpenXR = 1,
        Cave = 2,
        AndroidOpenXR = 3,
        WebGL = 4,
    }
}
