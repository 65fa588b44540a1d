using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Core.Unity.Utils
{
    public static class PhysicsUtils
    {
        /// <summary>
        /// Sorts the first count hits, nearest first; the rest of the buffer is left as it is.
        /// </summary>
        public static void SortRaycastHitsByDistance(ref RaycastHit[] hits, int count)
        {
            Array.Sort(hits, 0, count, Comparer<RaycastHit>.Create((a, b) => a.distance.CompareTo(b.distance)));
        }
    }
}
