/*
 * Flags lets Pressed and Released combine into one value, 3.
 */
using System;
using Object=UnityEngine.Object;
using Type=System.Type;

namespace ZALRAZO.Unity.XR
{
    [Flags]
    public enum ButtonDeltaState
    {
        NoChange = 0,
        Pressed = 1,
        Released = 2,
    }
}
