/*
 * Tracks how long a point has stayed inside one cubic area and raises OnTimerTriggered once the
 * inside time adds up to timer seconds. Start sets the limit and begins timing at once if the
 * point is already inside. ProcessEnterEvent gets the list of areas that hold the point now; it
 * records entry when the point moves from outside to inside, and on exit adds the stay just ended
 * to _currentTimer. UpdateTimer is polled and compares the current stay plus that stored time with
 * the limit. An enter time of -1 means no stay is being timed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class CubicAreaTimer
    {
        public ObjectEvent OnTimerTriggered;
        public CubicArea      cubicArea;
        public bool           resetAfterExit;
        
        private float      _currentTimer;
        public float       currentTimer => _currentTimer;
        
    #region enter/exit 
        public float       timer = 60;
        private float      _lastEnterTime = -1;
        public bool        started => _started;
        private bool       _isInside;
        private bool       _started;
    #endregion // enter/exit 
        
        public CubicAreaTimer(CubicArea cubicArea, float timer)
        {
            this.cubicArea = cubicArea;
            this.timer = timer;
        }

        
        public void Start(Vector3 posToCheck, float timer)
        {
            this.timer = timer;
            _started = true;
            // Only the current stay restarts here; time stored in _currentTimer is kept, and only
            // Stop or an exit with resetAfterExit zeroes it.
            if ( cubicArea.isInside(posToCheck))
            {
                _isInside = true;
                _lastEnterTime = Time.time;
            }
            else
            {
                _isInside = false;
                _lastEnterTime = -1;
            }
        }
        
        public void Stop()
        {
            _currentTimer = 0;
            _lastEnterTime = -1;
            _started = false;
        }
        
        public bool UpdateTimer()
        {
            bool timedOut = false;
            // Fires only while started and timing a stay. Example: timer 60, 20 s stored from an
            // earlier stay, entered again at time 100: 140 - 100 + 20 = 60, so it fires at time
            // 140.
            if (_started && _lastEnterTime > 0 && Time.time - _lastEnterTime + _currentTimer >= timer)
            {
                try { OnTimerTriggered?.Invoke(this);} catch (Exception e) { Debug.LogException(e); }
                // Clearing the enter time stops a repeat trigger on every later frame until the
                // area is entered again.
                _lastEnterTime = -1;
                timedOut = true;
            }
            return timedOut;
        }
        
        public bool ProcessEnterEvent(List<CubicArea> areasToCheck)
        {
            bool wasInside = _isInside;
            
            bool isInside = false;
            if (_started)
            {
                // The timer's own area must appear in the list for the point to count as inside.
                // The entry time is set only on the step from outside to inside, so repeated calls
                // while inside keep the first entry time.
                for (int i = 0; i < areasToCheck.Count; i++)
                {
                    if (areasToCheck[i] == cubicArea)
                    {
                        isInside = true;
                        if (!wasInside)
                            _lastEnterTime = Time.time;
                        _isInside = true;
                        break;
                    }
                }

                if (isInside == false) // Exit
                {
                    _isInside = false;
                    // With resetAfterExit the stored time is dropped. Otherwise the stay just
                    // ended is added: entered at 10 and leaving at 25 adds 15. After a trigger the
                    // enter time is -1, so that stay adds nothing.
                    if (resetAfterExit)
                        _currentTimer = 0;
                    else if( wasInside && _lastEnterTime > 0 )
                        _currentTimer += Time.time - _lastEnterTime;
                    _lastEnterTime = -1;
                }
            }

            return isInside;
        }
    }
}
