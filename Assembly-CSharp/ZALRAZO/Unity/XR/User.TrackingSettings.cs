/*
 * Serializable tracking settings: ground origin, body orientation, head-body angle limits
 * (defaults 45 and 10) and per-part tracking flags.
 */
using System;

namespace ZALRAZO.Unity.XR
{
    public static partial class User
    {
        [Serializable]
        public class TrackingSettings
        {
            public GroundOrigin groundOrigin;
            public BodyOrientation bodyOrientation;
            public float headBodyMaxAngle = 45;
            public float headBodyMinAngle = 10;

            /// <summary>
            /// Every tracking flag defaults to true.
            /// </summary>
            public bool headIsTracked = true;
            public bool rightHandIsTracked = true;
            public bool leftHandIsTracked = true;
        }
    }
}
