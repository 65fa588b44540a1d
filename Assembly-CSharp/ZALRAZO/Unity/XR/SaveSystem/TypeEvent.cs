/*
 * Delegate carrying a Type plus any number of extra arguments.
 */
using System;
using Object=UnityEngine.Object;
using Type=System.Type;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    internal delegate void TypeEvent(Type t, params object[] args);
}
