/*
 * Serializable UnityEvent types, so inspector-bound handlers can receive a device, or a pointer
 * event together with a device.
 */
using ZALRAZO.Unity;
using System;
using UnityEngine.Events;
using UnityEngine;
using ZALRAZO.Unity.XR;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR
{
    public static class UnityEvents
    {
        [Serializable]
        public class OnInteractType : UnityEvent<IUserDevice> { }

        [Serializable]
        public class OnPointerType : UnityEvent<PointerEvent, IUserDevice> { }
    }
}
