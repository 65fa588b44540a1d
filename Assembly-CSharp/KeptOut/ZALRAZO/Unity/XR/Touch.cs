/*
 * Keeps one scene-wide record of touches, keyed by finger id. Awake keeps the first instance and
 * destroys any later duplicate object. UpdateTouches adds a TouchData entry for each finger id
 * that Input reports and that is not yet stored. UpdateJoystickUsage then flags whether that
 * finger drives the virtual joystick.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZALRAZO.Unity.XR
{
    public class TouchScreenInput : MonoBehaviour
    {
        public static TouchScreenInput instance { get; private set; }
        public Dictionary<int, TouchData> touchData { get; private set; } = new Dictionary<int, TouchData>(4);

        private void Awake()
        {
            if (instance != null)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
        }
        /// <summary>
        /// Both static methods use instance directly, so Awake must have run first.
        /// </summary>
        public static void UpdateTouches()
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                var touch = Input.touches[i];
                // An existing finger id keeps its entry, so its joystick flag survives repeated
                // updates.
                if (instance.touchData.ContainsKey(touch.fingerId) == false)
                    instance.touchData.Add(touch.fingerId, new TouchData(touch));
            }
        }
        public static void UpdateJoystickUsage(int fingerId, bool newState)
        {
            if (instance.touchData.ContainsKey(fingerId))
                instance.touchData[fingerId].isUsingVirtualJoystick = newState;
        }
        public void OnDestroy()
        {
            instance = null;
        }
    }
    public class TouchData
    {
        /// <summary>
        /// Holds -1 until the constructor copies the id from the touch.
        /// </summary>
        public int fingerId { get; private set; } = -1;
        public Touch touch;
        public bool isUsingVirtualJoystick { get; set; }
        public TouchData(Touch touch)
        {
            this.fingerId = touch.fingerId;
            this.isUsingVirtualJoystick = false;
        }
    }
}
