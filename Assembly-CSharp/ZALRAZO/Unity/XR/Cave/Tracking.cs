/*
 * Connects to a tracker address on enable and disconnects on disable. Each received pose is scaled
 * component by component and written into this transform's local position and rotation. Update
 * pumps the shared Tracker every frame.
 */
using ZALRAZO.Core.Unity.Validator;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Cave
{
    public class Tracking: ZALRAZO.Core.Unity.CoreMonoBehaviour, ITracking
    {
        /// <summary>
        /// Held in a field so the delegate handed to native code stays referenced while connected.
        /// </summary>
        event TrackingCallback _trackingCallback;
        public static event LogCallback logCallback;
        public string address = "Tracker@localhost";
        /// <summary>
        /// The defaults negate position x and quaternion y and z, which mirrors poses across the x
        /// axis.
        /// </summary>
        public Vector3 positionFactor = new Vector3(-1f, 1f, 1f);
        public Quaternion rotationFactor = new Quaternion(1f, -1f, -1f, 1f);

        string _address;

        [SerializeField] [Required] private Transform _offset;
        public Transform offset => _offset;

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
            Debug.LogFormat("Connect {0}", address);
            _trackingCallback = (Tracker.Position p, Tracker.Rotation r) =>
            {
				transform.SetLocalPositionAndRotation(new Vector3(p.x * positionFactor.x, p.y * positionFactor.y, p.z * positionFactor.z),
					new Quaternion(r.x * rotationFactor.x, r.y * rotationFactor.y, r.z * rotationFactor.z, r.w * rotationFactor.w));
                return 0;
            };
            Tracker.Connect(address, _trackingCallback);
            // Remembered so that Disconnect uses the address actually connected, even if address
            // changes later.
            _address = address;
        }

        void Disconnect()
        {
            Debug.LogFormat("Disconnect {0}", _address);
            Tracker.Disconnect(_address);
        }
    }
}
