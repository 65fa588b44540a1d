/*
 * Turns transform motion into a filtered movement amount and a hysteresis flag. Each
 * Vector3NoiseReduction averages batches of samples and reports how far consecutive averages
 * moved; TransformNoiseReduction adds this up for position and Euler rotation and feeds the total
 * to a BoolOverload, which switches on at or above max and off at or below min.
 */
using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [Serializable]
    public class BoolOverload
    {
        public float min;
        public float max;

        private bool _value;

        public bool value => _value;
            
        /// <summary>
        /// Between min and max the previous value is kept: with min 0.1 and max 0.3, 0.35 sets
        /// true, 0.2 keeps true, 0.05 sets false. A max below min is raised to min, and equal
        /// bounds freeze the value, which starts false.
        /// </summary>
        public bool Update(float newValue)
        {
            if(max < min)
                max = min;
            
            if(max != min)
            {
                if(newValue <= min)
                {
                    _value = false;
                }
                else if(newValue >= max)
                {
                    _value = true;
                }
            }
            return value;
        }
    }

    [Serializable]
    public class Vector3NoiseReduction
    {
        public int step = 10;

        public float ratio = 1f;
        
        public Vector3 value => _diffValue;
        
        private Vector3 _diffValue = Vector3.zero;

        private Vector3 _sumValue = Vector3.zero;

        private int _sumCounter = 0;

        private float _distance;

        public float distance
        {
            get
            {
                return this._distance;
            }
        }

        /// <summary>
        /// Collects step samples, then on the next call averages them and discards that call's
        /// sample, so a batch spans step + 1 calls and true is returned once per batch. distance is
        /// the scaled gap between the previous and the new average and holds between batches; the
        /// first average is compared with zero.
        /// </summary>
        public bool Update(Vector3 value)
        {
            if(_sumCounter >= step)
            {
                var result = _sumValue / step;
                _distance = Vector3.Distance(_diffValue, result) * ratio;
                _diffValue = result;

                _sumValue = Vector3.zero;
                _sumCounter = 0;
                
                return true;
            }

            _sumValue += value;
            _sumCounter++;

            return false;
        }
    }

    [Serializable]
    public class TransformNoiseReduction
    {
        public Vector3NoiseReduction position;
        public Vector3NoiseReduction rotation;
        
        public BoolOverload distanceOverload;

        private float _distance;
        
        public float distance 
        {
            get
            {
                return _distance;
            }
        }

        public TransformNoiseReduction()
        {
            distanceOverload = new BoolOverload();
        }
        public void Update(Transform transform, bool local = false)
        {
            if(local)
            {
                position.Update(transform.localPosition);
                rotation.Update(transform.localEulerAngles);
            }
            else
            {
                position.Update(transform.position);
                rotation.Update(transform.eulerAngles);
            }

            // Position and Euler-angle distances are added directly, and both only change when
            // their batch completes, so the flag lags the motion by up to a batch.
            _distance = position.distance + rotation.distance;

            distanceOverload.Update(_distance);
        }
    }    
}
