/*
 * Turns a stream of two-axis stick readings into discrete swap steps. Each Update call first
 * passes the reading to CheckStart. CheckStart waits for the stick to leave the rest position,
 * remembers that first position, and starts a swap on whichever axis moves further from it than
 * startDelta. Once a swap has started, Update measures the selected axis against the value it had
 * at the start, counts 0.2-wide cranks, tracks direction, and reports a quick click when the stick
 * returns to zero within half a second. Every path returns an Info built from the same shared
 * fields, and a swap ends on release, on a press or on ForceStop.
 */
using UnityEngine;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;

namespace ZALRAZO.Unity.XR
{
    namespace Swapping
    {
        public class Swapper
        {
#region PRIVATES/PROTECTED -------------------------------
            /// <summary>
            /// Seconds after the start within which a return to zero is reported as a quick click.
            /// </summary>
            private const float QUICK_SWAP_TIMEOUT = 0.5f;
            /// <summary>
            /// Minimum change in magnitude from the start value before a direction is recorded or a
            /// crank change is reported.
            /// </summary>
            private const float MIN_VALUE_OFFSET = 0.05f;
            /// <summary>
            /// Axis distance per crank step, and also the default start threshold on both axes.
            /// </summary>
            private const float CRANK = 0.2f;
            public const float DEG_PER_CRANK = 10f;
            public const float PRECISION_FACTOR = 10f;
            public const byte POSITIVE = 0;
            public const byte NEGATIVE = 1;

            /// <summary>
            /// Selected-axis value from the previous started call; the per-call precision value is
            /// measured from it.
            /// </summary>
            private float _lastValue;
            private bool _started;
            private float _startTime;
            private float _startValue;
            /// <summary>
            /// Crank count reported last; a different freshly computed count triggers
            /// VALUE_CHANGED.
            /// </summary>
            private int _lastCrank;
            /// <summary>
            /// Holds POSITIVE or NEGATIVE. It starts at 0, which is POSITIVE, and is not reset
            /// between swaps.
            /// </summary>
            private byte _direction;
            private float _precisionValue;
            private Axis selectedAxis;

            /// <summary>
            /// True once a non-zero reading has been stored in _startPos and the threshold has not
            /// yet been crossed.
            /// </summary>
            private bool _startSequenceInit;
            private Vector2 _startPos;
            private Vector2 startDelta;
#endregion -------------------------------


            public Swapper()
            {
                _started = false;
                _lastValue = 0;
                _lastCrank = 0;

                startDelta = new Vector2(CRANK, CRANK);

                _startSequenceInit = false;
            }

            public void SetStartDelta(Vector2 startDelta)
            {
                this.startDelta = startDelta;
            }

            public void ForceStop()
            {
                _started = false;
                _lastValue = 0;
            }

            /// <summary>
            /// Returns the absolute offset from the remembered start position and puts the signed
            /// offset, start minus current, in delta. Both are zero while the stick is centered or
            /// only the reference has just been taken.
            /// </summary>
            private Vector2 CheckStart(float horizontal, float vertical, out Vector2 delta)
            {
                if (_started)
                {
                    delta = new Vector2(_startPos.x - horizontal, _startPos.y - vertical);
                    return delta.Abs();
                }
                // A centered stick discards any half-started sequence, so the next movement is
                // measured from a new position.
                if (Mathf.Approximately(horizontal, 0) && Mathf.Approximately(vertical, 0))
                {
                    delta = Vector2.zero;
                    _startSequenceInit = false;
                    return Vector2.zero;
                }
                // The first off-center reading only records the reference, so no axis can start on
                // that same call.
                if (!_startSequenceInit)
                {
                    _startSequenceInit = true;
                    _startPos = new Vector2(horizontal, vertical);
                    delta = Vector2.zero;
                    return Vector2.zero;
                }
                
                delta = new Vector2(_startPos.x - horizontal, _startPos.y - vertical);

                var absDelta = delta.Abs();

                // The dominant axis wins, and ties go to vertical. Example with the default
                // threshold: start (0.1, 0) and reading (0.4, 0.05) give an absolute offset of
                // (0.3, 0.05), so horizontal starts with _startValue 0.4.
                if (absDelta.x> absDelta.y)
                {
                    if(absDelta.x > startDelta.x)
                    {
                        selectedAxis = Axis.HORIZONTAL;
                        _startValue = horizontal;
                        _started = true;
                        _lastCrank = 0;
                        _startSequenceInit = false;
                        _lastValue = horizontal;
                        _startTime = Time.time;
                    }
                }
                else 
                {
                    if (absDelta.y > startDelta.y)
                    {
                        selectedAxis = Axis.VERTICAL;
                        _startValue = vertical;
                        _started = true;
                        _lastCrank = 0;
                        _startSequenceInit = false;
                        _lastValue = vertical;
                        _startTime = Time.time;
                    }
                }

                return absDelta;    
            }

            /// <summary>
            /// Call once per frame. isPressed cancels a running swap. The Boolean passed to Info is
            /// false when idle, cancelled or released within the timeout, and true on the other
            /// paths.
            /// </summary>
            public Info Update(float horizontal, float vertical, bool isPressed = false)
            {
                var result = CheckStart(horizontal, vertical, out var delta);

                if (_started == false) return new Info(selectedAxis, Result.NOTHING_DONE, _direction, _lastCrank, _precisionValue, false, result, delta);
                if (isPressed)
                {
                    _started = false;
                    _lastValue = 0;
                    return new Info(selectedAxis, Result.NOTHING_DONE, _direction, _lastCrank, _precisionValue, false, result, delta);
                }

                float value = selectedAxis == Axis.HORIZONTAL ? horizontal : vertical;
                float diff = value - _startValue;
                // Distance moved since the previous started call, reported as the precision value.
                _precisionValue = Mathf.Abs(value - _lastValue);
                // The cast truncates toward zero. Example: start 0.4 and value 0.9 give diff 0.5
                // and crank 2; value -0.1 gives diff -0.5 and crank -2.
                int crank = (int)(diff / CRANK);
                // Releasing ends the swap. Past the timeout the call still falls through and
                // reports a final step below.
                if (Mathf.Approximately(value, 0))
                {
                    _started = false;
                    if (Time.time <= _startTime + QUICK_SWAP_TIMEOUT)
                    {
                        // A start value within 0.05 of zero in magnitude yields NOTHING_DONE
                        // instead of a quick click.
                        if(Mathf.Abs(Mathf.Abs(value) - Mathf.Abs(_startValue)) < MIN_VALUE_OFFSET)
                        {
                            _lastValue = value;
                            return new Info(selectedAxis, Result.NOTHING_DONE, _direction, _lastCrank, _precisionValue, false, result, delta);
                        }
                        else
                        {
                            _lastValue = value;
                            return new Info(selectedAxis, Result.QUICK_CLICK, _direction, _lastCrank, _precisionValue, false, result, delta);
                        }
                    }
                }

                bool updateDirection = false;
                // Magnitudes are compared, so a value of -0.4 against a start of 0.4 falls inside
                // the offset and leaves the direction as it was.
                if (Mathf.Abs(Mathf.Abs(value) - Mathf.Abs(_startValue)) >= MIN_VALUE_OFFSET)
                {
                    // The sign of value minus start picks the direction; updateDirection flags a
                    // flip from the previous one.
                    if (value - _startValue < 0)
                    {
                        if (_direction == POSITIVE) updateDirection = true;
                        _direction = NEGATIVE;
                    }
                    else
                    {
                        if (_direction == NEGATIVE) updateDirection = true;
                        _direction = POSITIVE;
                    }
                }

                if (crank != _lastCrank || updateDirection)
                {
                    // Inside the offset the new crank is not stored, so it is compared again on
                    // the next call.
                    if (Mathf.Abs(Mathf.Abs(value) - Mathf.Abs(_startValue)) < MIN_VALUE_OFFSET)
                    {
                        _lastValue = value;
                        return new Info(selectedAxis, Result.NOTHING_DONE, _direction, _lastCrank, _precisionValue, true, result, delta);

                    }
                    else
                    {
                        _lastCrank = crank;
                        _lastValue = value;
                        return new Info(selectedAxis, Result.VALUE_CHANGED, _direction, _lastCrank, _precisionValue, true, result, delta);
                    }
                }
                else
                {
                    _lastValue = value;
                    // Same crank and same direction: only the fine position moved.
                    return new Info(selectedAxis, Result.PRECISION_CHANGED, _direction, _lastCrank, _precisionValue, true, result, delta);
                }
            }
        }
    }
}
