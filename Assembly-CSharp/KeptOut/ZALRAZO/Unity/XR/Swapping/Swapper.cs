/*
 * Turns a stream of two-axis stick samples into swipe and crank gestures on a single locked axis.
 * Each frame the caller passes the stick position to Update, which first runs CheckStart. A first
 * non-zero sample anchors a start position, and a later sample that moves far enough from it along
 * its dominant axis starts a gesture and locks that axis. While a gesture runs, Update measures
 * the locked axis against its start value to report crank steps, direction turns, smooth moves, or
 * a quick swap when the stick returns to rest soon after starting. ForceStop and a pressed button
 * both end the gesture.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR.Swapping
{
    public class Swapper
    {
        /// <summary>
        /// Seconds after the gesture starts during which a return to rest counts as a swap.
        /// </summary>
        const float QUICK_SWAP_TIMEOUT = 0.5f;
        /// <summary>
        /// Minimum change in magnitude from the start value before direction can change or a crank
        /// or swap is reported.
        /// </summary>
        const float MIN_VALUE_OFFSET = 0.05f;
        /// <summary>
        /// Stick travel per crank step, and also the default start threshold on each axis.
        /// </summary>
        const float CRANK = 0.2f;
        public const float DEG_PER_CRANK = 10;

        public const float PRECISION_FACTOR = 10.0f;

        public const byte POSITIVE = 0;
        public const byte NEGATIVE = 1;

        float _lastValue;
        bool _started;

        float _startTime;
        float _startValue;

        int _lastCrank;

        /// <summary>
        /// Starts as POSITIVE (0), so the first movement below the start value counts as a turn.
        /// </summary>
        byte _direction;

        /// <summary>
        /// Absolute change of the locked axis since the previous sample, recomputed on each started
        /// Update.
        /// </summary>
        float _precisionValue;
        Axis selectedAxis;
        bool _startSequenceInit;
        Vector2 _startPos;
        Vector2 startDelta;

        public Swapper()
        {
            _started = false;
            _lastValue = 0;
            _lastCrank = 0;

            // Each axis must move more than this from the anchored position to start a gesture;
            // SetStartDelta replaces it.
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
        /// Returns the absolute offset from the anchor and writes the signed anchor-minus-current
        /// offset to delta; once a gesture has started it only reports these.
        /// </summary>
        Vector2 CheckStart(float horizontal, float vertical, out Vector2 delta)
        {
            if (_started)
            {
                delta = new Vector2(_startPos.x - horizontal, _startPos.y - vertical);
                return delta.Abs();
            }

            // A resting stick drops any anchor, so the next non-zero sample anchors afresh.
            if (Mathf.Approximately(horizontal, 0) && Mathf.Approximately(vertical, 0))
            {
                delta = Vector2.zero;
                _startSequenceInit = false;
                return Vector2.zero;
            }

            if (!_startSequenceInit)
            {
                _startSequenceInit = true;

                _startPos = new Vector2(horizontal, vertical);
                delta = Vector2.zero;

                return Vector2.zero;
            }
            else
            {
                delta = new Vector2(_startPos.x - horizontal, _startPos.y - vertical);

                Vector2 absDelta = delta.Abs();
                // The larger offset picks the axis, and a tie takes the vertical branch. Example:
                // anchor (0.1, 0) and sample (0.4, 0.1) give offsets 0.3 and 0.1, and 0.3 > 0.2
                // starts a horizontal gesture with start value 0.4.
                if (absDelta.x > absDelta.y)
                {
                    if (absDelta.x > startDelta.x)
                    {
                        selectedAxis = Axis.Horizontal;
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
                        selectedAxis = Axis.Vertical;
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
        }

        public Info Update(float horizontal, float vertical, bool isPressed = false)
        {
            var absDelta = CheckStart(horizontal, vertical, out var deltaStick);

            if (!_started)
                return new Info(selectedAxis, Result.NoChange, _direction, _lastCrank, _precisionValue, false, absDelta, deltaStick);

            if (isPressed)
            {
                _started = false;
                _lastValue = 0;
                return new Info(selectedAxis, Result.NoChange, _direction, _lastCrank, _precisionValue, false, absDelta, deltaStick);
            }

            float value;
            if (selectedAxis == Axis.Horizontal)
                value = horizontal;
            else
                value = vertical;

            float delta = value - _startValue;

            _precisionValue = Mathf.Abs(value - _lastValue);

            // The cast truncates toward zero: start 0.3 and value 0.75 give delta 0.45 and crank
            // 2, and a delta of -0.3 gives -1.
            int currentCrank = (int)(delta / CRANK);

            // A return to rest ends the gesture. Since value is about zero, the test below
            // compares the start value's magnitude with 0.05; e.g. start 0.6 released within 0.5 s
            // yields Swapped. After the timeout the sample still goes through the checks below.
            if (Mathf.Approximately(value, 0))
            {
                _started = false;

                if (Time.time <= _startTime + QUICK_SWAP_TIMEOUT)
                {
                    if (Mathf.Abs(Mathf.Abs(value) - Mathf.Abs(_startValue)) < MIN_VALUE_OFFSET)
                    {
                        _lastValue = value;
                        return new Info(selectedAxis, Result.NoChange, _direction, _lastCrank, _precisionValue, false, absDelta, deltaStick);
                    }

                    _lastValue = value;
                    return new Info(selectedAxis, Result.Swapped, _direction, _lastCrank, _precisionValue, false, absDelta, deltaStick);
                }
            }

            var madeTurn = false;
            // Direction only updates when the magnitude differs enough from the start; mirrored
            // positions such as 0.5 and -0.5 give a difference of zero.
            if (Mathf.Abs(Mathf.Abs(value) - Mathf.Abs(_startValue)) >= MIN_VALUE_OFFSET)
            {
                if (value - _startValue < 0)
                {
                    if (_direction == POSITIVE)
                        madeTurn = true;

                    _direction = NEGATIVE;
                }
                else
                {
                    if (_direction == NEGATIVE)
                        madeTurn = true;

                    _direction = POSITIVE;
                }
            }

            // In the example above, crank 2 differs from 0 and the 0.45 magnitude difference
            // passes, so _lastCrank becomes 2 and Crank is returned. A change too close to the
            // start magnitude is reported as NoChange without storing the crank.
            if (currentCrank != _lastCrank || madeTurn)
            {
                if (Mathf.Abs(Mathf.Abs(value) - Mathf.Abs(_startValue)) < MIN_VALUE_OFFSET)
                {
                    _lastValue = value;
                    return new Info(selectedAxis, Result.NoChange, _direction, _lastCrank, _precisionValue, true, absDelta, deltaStick);
                }

                _lastCrank = currentCrank;
                _lastValue = value;
                return new Info(selectedAxis, Result.Crank, _direction, _lastCrank, _precisionValue, true, absDelta, deltaStick);
            }

            _lastValue = value;
            return new Info(selectedAxis, Result.SmoothMove, _direction, _lastCrank, _precisionValue, true, absDelta, deltaStick);
        }
    }
}
