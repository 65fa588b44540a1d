/*
 * Carries the outcome of one gesture evaluation: the chosen axis, a Result, a direction byte, a
 * crank count, a precision value and two 2D deltas. Every value is fixed by the constructor except
 * inProgress, which stays publicly writable. Because this is a struct, setting inProgress on a
 * copy leaves the original unchanged.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR.Swapping
{
    public struct Info
    {
        private readonly Axis    _selectedAxis;
        public  readonly Axis    selectedAxis => _selectedAxis;
        private readonly Result  _result;
        public  readonly Result  result => _result;
        private readonly byte    _direction;
        public  readonly byte    direction => _direction;
        public           bool    inProgress;
        private readonly int     _crank;
        public  readonly int     crank => _crank;
        /// <summary>
        /// Neither delta has a setter, so both can only be set by the constructor even though the
        /// fields are not readonly.
        /// </summary>
        private          Vector2 _deltaABS;
        public           Vector2 deltaABS => _deltaABS;
        private          Vector2 _delta;
        public           Vector2 delta => _delta;
        private readonly float   _precision;
        public  readonly float   precision => _precision;

        /// <summary>
        /// The parameter order differs from the field order. progressStarted feeds inProgress, and
        /// deltaABS and delta must not be passed in swapped positions.
        /// </summary>
        public Info(Axis axis, Result result, byte direction, int crank, float precisionValue, bool progressStarted, Vector2 deltaABS, Vector2 delta)
        {
            _selectedAxis = axis;
            _direction = direction;
            _result = result;
            _crank = crank;
            _precision = precisionValue;
            _deltaABS = deltaABS;
            _delta = delta;
            inProgress = progressStarted;
        }
    }
}
