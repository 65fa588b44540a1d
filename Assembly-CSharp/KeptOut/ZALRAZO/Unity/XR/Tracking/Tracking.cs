/*
 * Moves this object's local pose from an external tracker. Enabling connects to address with a
 * callback that writes the scaled position and rotation, each frame pumps Tracker.Update, and
 * disabling disconnects.
 */
using UnityEngine;
using ZALRAZO.Utils.Log;

namespace ZALRAZO.Unity.XR.Tracking
{
    /**
     * To be attached to a GameObject moved by an external tool.
     */
    [AddComponentMenu("ZALRAZO/XR/Tracking")]
    public class Tracking : MonoBehaviour
    {
        public string address = "Tracker@localhost";
        /// <summary>
        /// The address actually connected, so Disconnect still uses it if address is edited while
        /// the component is enabled.
        /// </summary>
        private string _address;
        /// <summary>
        /// Applied per component. The defaults negate x of the position and y and z of the
        /// rotation, which mirrors the pose across the YZ plane.
        /// </summary>
        public Vector3 positionFactor = new Vector3(-1.0f, 1.0f, 1.0f);
        public Quaternion rotationFactor = new Quaternion(1.0f, -1.0f, -1.0f, 1.0f);
        public Transform offset;

        /// <summary>
        /// Held in a field to keep the delegate alive while the native side holds its pointer.
        /// </summary>
        private TrackingCallback trackingCallback;
        private static LogCallback logCallback;

        void OnEnable()
        {
            Connect();
        }

        void OnDisable()
        {
            Disconnect();
        }

        void Update()
        {
            Tracker.Update();
        }

        void Connect()
        {
            UnityEngine.Debug.LogFormat("Connect {0}", address);

            trackingCallback = (Tracker.Position p, Tracker.Rotation r) => {
                transform.localPosition = new Vector3(p.x * positionFactor.x, p.y * positionFactor.y, p.z * positionFactor.z);
                transform.localRotation = new Quaternion(r.x * rotationFactor.x, r.y * rotationFactor.y, r.z * rotationFactor.z, r.w * rotationFactor.w);
                return 0;
            };

            Tracker.Connect(address, trackingCallback);
            _address = address;
        }

        void Disconnect()
        {
            UnityEngine.Debug.LogFormat("Disconnect {0}", _address);
            Tracker.Disconnect(_address);
        }
    }
}
