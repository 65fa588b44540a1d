using System;
using UnityEngine;

namespace ZALRAZO.Unity.Filters {
    /// <summary>
    /// Smooths a followed position: the target moves towards the source at speed per second; the first update (or one after Reset) snaps.
    /// </summary>
    [Serializable]
    public class PositionFilter {
        public bool active = true;
        public float speed = 10f;
        private bool _started;

        public void Reset() { _started = false; }

        public void Update(Transform source, Transform target) {
            target.position = active && _started ? Vector3.Lerp(target.position, source.position, Mathf.Clamp01(Time.deltaTime * speed)) : source.position;
            _started = true;
        }
    }

    /// <summary>
    /// Same smoothing for the rotation.
    /// </summary>
    [Serializable]
    public class RotationFilter {
        public bool active = true;
        public float speed = 10f;
        private bool _started;

        public void Reset() { _started = false; }

        public void Update(Transform source, Transform target) {
            target.rotation = active && _started ? Quaternion.Slerp(target.rotation, source.rotation, Mathf.Clamp01(Time.deltaTime * speed)) : source.rotation;
            _started = true;
        }
    }
}
