using UnityEngine.Serialization;

namespace ZALRAZO.Unity.XR
{
    using System;
    using UnityEngine;

    /// <summary>
    /// SphereCast settings.
    /// </summary>
    [Serializable]
    public class DeviceSphereCastSettings
    {
        /// <summary>
        /// The radius of spherecastl.
        /// </summary>
        [SerializeField, FormerlySerializedAs("radius")]
        private float _radius;

        /// <summary>
        /// The sphere cast radius.
        /// </summary>
        public float radius { get => _radius; set => _radius = value; }

        /// <summary>
        /// The distance of spherecastl.
        /// </summary>
        [SerializeField, FormerlySerializedAs("distance")]
        private float _distance;

        /// <summary>
        /// The distance factor.
        /// </summary>
        public float distanceFactor { get; set; } = 1.0f;

        /// <summary>
        /// The sphere cast distance.
        /// </summary>
        public float distance { get => _distance * distanceFactor; set => _distance = value; }

        /// <summary>
        /// Whether the sphere cast is allow the hit of colliders of which surface passes through sphere start position.
        /// </summary>
        [SerializeField, FormerlySerializedAs("insideHitAllowed")]
        private bool _insideHitAllowed;

        /// <summary>
        /// Whether the sphere cast is allow the hit of colliders of which surface passes through sphere start position.
        /// </summary>
        public bool insideHitAllowed { get => _insideHitAllowed; set => _insideHitAllowed = value; }

        /// <summary>
        /// When the interaction occurs, a change in the distance is allowed or not.
        /// </summary>
        [SerializeField, FormerlySerializedAs("changeDistanceAllowed")]
        private bool _changeDistanceAllowed = true;

        /// <summary>
        /// Whether a change in distance when the interaction occurs is allowed.
        /// </summary>
        public bool changeDistanceAllowed { get => _changeDistanceAllowed; set => _changeDistanceAllowed = value; }

        /// <summary>
        /// If you want to direction of sphere cast is custom.
        /// </summary>
        [SerializeField, FormerlySerializedAs("useCustomDirection")]
        private bool _useCustomDirection;

        /// <summary>
        /// If you want to direction of sphere cast is custom.
        /// </summary>
        public bool useCustomDirection { get => _useCustomDirection; set => _useCustomDirection = value; }

        /// <summary>
        /// The direction of sphereCast.
        /// </summary>
        [SerializeField, FormerlySerializedAs("customDirection")]
        private Vector3 _customDirection = Vector3.forward;

        /// <summary>
        /// The direction of sphere cast.
        /// </summary>
        public Vector3 customDirection { get => _customDirection; set => _customDirection = value; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceSphereCastSettings"/> class.
        /// </summary>
        /// <param name="radius">The cast radius.</param>
        /// <param name="distance">The cast distance.</param>
        /// <param name="insideHitAllowed">Whether the hit is allowed if the sphere surface penetrates the object.</param>
        /// <param name="changeDistanceAllowed">Whether it is possible to change the cast distance during operation.</param>
        public DeviceSphereCastSettings(float radius = 0.01f, float distance = Mathf.Infinity, bool insideHitAllowed = false, bool changeDistanceAllowed = true)
        {
            // Assignments go through the properties, so distanceFactor (1 by default) already
            // applies to later reads of distance.
            this.radius = radius;
            // The default Mathf.Infinity stays infinite when multiplied by any positive factor,
            // but a factor of 0 yields NaN on read.
            this.distance = distance;
            this.insideHitAllowed = insideHitAllowed;
            this.changeDistanceAllowed = changeDistanceAllowed;
        }

        /// <summary>
        /// Copy settings.
        /// </summary>
        /// <param name="sphereCastSettings">The sphere cast settings to update.</param>
        public void CopyTo(DeviceSphereCastSettings sphereCastSettings)
        {
            // A null target is silently ignored.
            if (sphereCastSettings != null)
            {
                // useCustomDirection, customDirection and distanceFactor are not copied, so the
                // target keeps its own values for those.
                sphereCastSettings.radius = radius;
                // The scaled distance is read and stored raw in the target; with factors 2 on the
                // source and 3 on the target, a stored 5 is read there as 30.
                sphereCastSettings.distance = distance;
                sphereCastSettings.insideHitAllowed = insideHitAllowed;
                sphereCastSettings.changeDistanceAllowed = changeDistanceAllowed;
            }
        }
    }
}
