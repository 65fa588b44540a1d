/*
 * Callback shape receiving a Type and any number of extra arguments.
 */
using System;
using ZALRAZO.Unity.XR.Generic;
using UnityEngine;
using Event = ZALRAZO.Unity.Event;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    internal delegate void TypeEvent(Type t, params object[] args);
}
