using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A value snapshot of a Rigidbody's settings, so they can be put back later on the same or
    /// another body. Velocity, angular velocity and pose are not captured.
    /// </summary>
    public class RigidbodyAttributes
    {
        public float                   mass;
        public float                   drag;
        public float                   angularDrag;
        public bool                    useGravity;
        public bool                    isKinematic;
        public RigidbodyInterpolation  interpolation;
        public CollisionDetectionMode  collisionDetectionMode;
        public RigidbodyConstraints    constraints;

        public RigidbodyAttributes(Rigidbody rigibody)
        {
            this.mass                   = rigibody.mass;
            this.drag                   = rigibody.drag;
            this.angularDrag            = rigibody.angularDrag;
            this.useGravity             = rigibody.useGravity;
            this.isKinematic            = rigibody.isKinematic;
            this.interpolation          = rigibody.interpolation;
            this.collisionDetectionMode = rigibody.collisionDetectionMode;
            this.constraints            = rigibody.constraints;
        }

        /// <summary>
        /// Writes every captured setting back. Nothing is kept from the target's current values.
        /// </summary>
        public void CopyTo(Rigidbody rigibody)
        {
            rigibody.mass                   = this.mass;
            rigibody.drag                   = this.drag;
            rigibody.angularDrag            = this.angularDrag;
            rigibody.useGravity             = this.useGravity;
            rigibody.isKinematic            = this.isKinematic;
            rigibody.interpolation          = this.interpolation;
            rigibody.collisionDetectionMode = this.collisionDetectionMode;
            rigibody.constraints            = this.constraints;
        }
    }
}
