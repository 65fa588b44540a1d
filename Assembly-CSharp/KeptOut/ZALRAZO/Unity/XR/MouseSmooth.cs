/*
 * Tracks the pointer movement of one mouse button and eases the motion out after the button is
 * released. Each frame, Begin calls Update to refresh the button and position state, then blends
 * the stored delta toward the current one. End stores that blended delta and stops easing once it
 * settles. With useFullMouse set, position is built up from the Mouse X and Y axes instead of the
 * screen cursor.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    internal class MouseSmooth
    {
        public MouseSmooth(int index)
        {
            _index = index;
        }

        public void Reset()
        {
            _initialized = false;
        }

        public bool smoothing
        {
            get { return _smoothing; }
        }

        public Vector3 smoothDelta
        {
            get { return _smoothDelta; }
        }
        
        public float deltaTime
        {
            get { return _deltaTime; }
        }

        public float multiplier
        {
            get { return (useFullMouse ? 6f : 1f); }
        }

        public Vector3 position
        {
            // While smoothing, this returns _lastPosition, so delta is zero and each Begin pulls
            // the stored delta toward zero, which makes the motion decay.
            get { return _smoothing ? _lastPosition : (useFullMouse ? _position : Input.mousePosition); }
        }

        public Vector3 delta
        {
            get { return position - _lastPosition; }
        }

        public Vector3 lastDelta
        {
            get { return _lastDelta; }
        }

        public void Update(float time)
        {
            // The first Update after construction or Reset seeds both positions from the cursor,
            // so the first delta is zero.
            if (!_initialized)
            {
                _position = Input.mousePosition;
                _lastPosition = _position;
                _lastDelta = Vector3.zero;
                _initialized = true;
            }

            _deltaTime = time; 

            if (!useFullMouse)
            {
                if (buttonDown)
                {
                    // On press, the anchor jumps to the cursor, so a drag never starts from a
                    // stale position.
                    _lastPosition = Input.mousePosition;
                    _lastDelta = Vector3.zero;
                    return;
                }

                if (buttonUp)
                {
                    // Release only turns on smoothing; lastDelta keeps the last drag velocity to
                    // ease out from.
                    _smoothing = true;
                    return;
                }
            }
            else
            {
                _lastPosition = _position;
                _position += new Vector3(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"), 0);
            }
        }

        public bool Begin(float time, float smooth)
        {
            Update(time);
            // With smooth 10 and deltaTime 0.016, the factor is 0.16, a 16% step toward delta;
            // Lerp clamps factors above 1.
            _smoothDelta = Vector3.Lerp(lastDelta, delta, smooth * deltaTime);

            return (buttonPressed || smoothing);
        }

        public void End(float smoothEpsilon)
        {
            // Easing ends when a step changes the delta by less than smoothEpsilon.
            if (Vector3.Distance(_smoothDelta, lastDelta)<smoothEpsilon)
            {
                StopSmoothing();
            }
            Store(_smoothDelta, position);
        }

        public void StopSmoothing()
        {
            _smoothing = false;
        }

        public void Store(Vector3 delta, Vector3 position)
        {
            _lastDelta = delta;
            _lastPosition = position;
        }

        public bool buttonPressed
        {
            get { return Input.GetMouseButton(_index); }
        }

        public bool buttonDown
        {
            get { return Input.GetMouseButtonDown(_index); }
        }

        public bool buttonUp
        {
            get { return Input.GetMouseButtonUp(_index); }
        }

        public bool useFullMouse { get; set; }

        private bool _initialized;

        private int _index;

        private bool _smoothing;
        private Vector3 _position;
        private Vector3 _smoothDelta;
        private Vector3 _lastPosition;
        private Vector3 _lastDelta;
        private float _deltaTime;
    }
}
