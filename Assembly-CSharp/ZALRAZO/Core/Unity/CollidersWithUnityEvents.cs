/*
 * Forwards Unity's collision and trigger messages from this object to inspector-assignable
 * UnityEvents. Before any event fires, the other collider involved is checked against
 * _collidersToIgnore, and a match drops the message. Each of the six handlers applies the same
 * check, then passes the Collision or Collider that Unity supplied to the matching event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace ZALRAZO.Core.Unity
{
    /// <summary>
    /// Unity sends collision and trigger messages only to objects that have a collider, so one is
    /// required here.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class CollidersWithUnityEvents : CoreMonoBehaviour
    {
        /// <summary>
        /// Contains is a linear scan, so each message costs more as this list grows;
        /// FormerlySerializedAs keeps values saved under the old field name.
        /// </summary>
        [SerializeField, FormerlySerializedAs("collidersToIgnore")]
        private List<Collider> _collidersToIgnore = new List<Collider>();
        public UnityEvent<Collision> onCollisionEnter = new UnityEvent<Collision>();
        public UnityEvent<Collision> onCollisionStay = new UnityEvent<Collision>();
        public UnityEvent<Collision> onCollisionExit = new UnityEvent<Collision>();
        public UnityEvent<Collider> onTriggerEnter = new UnityEvent<Collider>();
        public UnityEvent<Collider> onTriggerStay = new UnityEvent<Collider>();
        public UnityEvent<Collider> onTriggerExit = new UnityEvent<Collider>();

        private void OnCollisionEnter(Collision collision)
        {
            // collision.collider is the other object's collider, not this one, so the ignore list
            // names the colliders this object hits.
            if (!_collidersToIgnore.Contains(collision.collider))
            {
                onCollisionEnter?.Invoke(collision);
            }
        }

        private void OnCollisionStay(Collision collision)
        {
            if (!_collidersToIgnore.Contains(collision.collider))
            {
                onCollisionStay?.Invoke(collision);
            }
        }

        private void OnCollisionExit(Collision collision)
        {
            if (!_collidersToIgnore.Contains(collision.collider))
            {
                onCollisionExit?.Invoke(collision);
            }
        }

        /// <summary>
        /// Trigger messages hand over the other collider directly, so it is compared as is.
        /// </summary>
        private void OnTriggerEnter(Collider collider)
        {
            if (!_collidersToIgnore.Contains(collider))
            {
                onTriggerEnter?.Invoke(collider);
            }
        }

        private void OnTriggerStay(Collider collider)
        {
            if (!_collidersToIgnore.Contains(collider))
            {
                onTriggerStay?.Invoke(collider);
            }
        }

        private void OnTriggerExit(Collider collider)
        {
            if (!_collidersToIgnore.Contains(collider))
            {
                onTriggerExit?.Invoke(collider);
            }
        }
    }
}
