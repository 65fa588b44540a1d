/*
 * Switches off every active ITargetInteractive found on colliders within a sphere around a tracked
 * transform, and remembers which ones it switched off so Unlock can turn exactly those back on.
 * Both Lock overloads rebuild that list from a fresh physics query. They differ only in how
 * exclusions are matched: one compares by instance, the other by exact runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Serialization;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class LockInteractionsInRange
    {
        private readonly Transform _trackedTransform;

        private readonly List<ITargetInteractive> _lockedTargets = new();
        /// <summary>
        /// Reused query buffer: OverlapSphereNonAlloc fills at most these 200 slots, so any
        /// colliders in the sphere beyond that count are not considered.
        /// </summary>
        private readonly Collider[] _hits = new Collider[200];

        public LockInteractionsInRange(Transform transformToTrack)
        {
            _trackedTransform = transformToTrack;
        }
        
        public void Lock(float radius, params ITargetInteractive[] exceptions)
        {
            _lockedTargets.Clear();
            
            var count = Physics.OverlapSphereNonAlloc(_trackedTransform.position, radius, _hits);
            
            for (int i = 0; i < count; ++i)
            {
                // Checking active first stops an item with several colliders in range from being
                // added twice, because the first hit sets it inactive and later hits then skip it.
                if (_hits[i].transform.TryGetComponent<ITargetInteractive>(out var interactiveItem) && interactiveItem.active &&
                    !exceptions.Contains(interactiveItem))
                {
                    interactiveItem.active = false;
                    _lockedTargets.Add(interactiveItem);
                }
            }
        }

        public void Lock(float radius, params Type[] exceptionTypes)
        {
            _lockedTargets.Clear();
            
            var count = Physics.OverlapSphereNonAlloc(_trackedTransform.position, radius, _hits);
            
            for (int i = 0; i < count; ++i)
            {
                if (_hits[i].transform.TryGetComponent<ITargetInteractive>(out var interactiveItem) && interactiveItem.active &&
                    !Array.Exists(exceptionTypes, (c => c == interactiveItem.GetType())))
                {
                    interactiveItem.active = false;
                    _lockedTargets.Add(interactiveItem);
                }
            }
        }

        public void Unlock()
        {
            int size = _lockedTargets.Count;

            for (var i = 0; i < size; i++)
            {
                _lockedTargets[i].active = true;
            }
            
            _lockedTargets.Clear();
        }
    }
}
