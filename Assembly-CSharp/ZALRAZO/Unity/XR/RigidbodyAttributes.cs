/*
 * Captures eight physics settings of a Rigidbody when constructed and writes them back with
 * CopyTo. Settings can be restored after being changed, or carried over to another Rigidbody.
 * Velocity, position and other state not listed here are not part of the snapshot.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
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

        /// <summary>
        /// Values are read once here, so later changes to the source Rigidbody are not reflected.
        /// </summary>
        public RigidbodyAttributes(Rigidbody rigidbody)
        {
            this.mass                   = rigidbody.mass;
            this.drag                   = rigidbody.drag;
            this.angularDrag            = rigidbody.angularDrag;
            this.useGravity             = rigidbody.useGravity;
            this.isKinematic            = rigidbody.isKinematic;
            this.interpolation          = rigidbody.interpolation;
            this.collisionDetectionMode = rigidbody.collisionDetectionMode;
            this.constraints            = rigidbody.constraints;
        }

        /// <summary>
        /// Overwrites all eight settings on the target. Fields edited on this object after capture
        /// are applied as edited.
        /// </summary>
        public void CopyTo(Rigidbody rigidbody)
        {
            rigidbody.mass                   = this.mass;
            rigidbody.drag                   = this.drag;
            rigidbody.angularDrag            = this.angularDrag;
            rigidbody.useGravity             = this.useGravity;
            rigidbody.isKinematic            = this.isKinematic;
            rigidbody.interpolation          = this.interpolation;
            rigidbody.collisionDetectionMode = this.collisionDetectionMode;
            rigidbody.constraints            = this.constraints;
        }
    }
}
