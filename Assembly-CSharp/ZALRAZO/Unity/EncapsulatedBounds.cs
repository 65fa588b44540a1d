/*
 * Pairs a Bounds with a center offset as a value type with equality. Equality against another
 * instance compares both parts, equality against a Vector3 compares only the offset, and the hash
 * combines both.
 */
#nullable enable
using System;
using UnityEngine;
namespace ZALRAZO.Unity
{
    public struct EncapsulatedBounds : IEquatable<EncapsulatedBounds>, IEquatable<Vector3>
    {
        public Bounds bounds;
        public Vector3 centerOffset;


        public EncapsulatedBounds(Bounds bounds, Vector3 centerOffset)
        {
            this.bounds = bounds;
            this.centerOffset = centerOffset;
        }

        public override readonly bool Equals(object obj)
        {
            EncapsulatedBounds o = (EncapsulatedBounds)obj;
            return (bounds == o.bounds) && (centerOffset == o.centerOffset);
        }

        public readonly bool Equals(EncapsulatedBounds eb)
        {
            return (bounds == eb.bounds) && (centerOffset == eb.centerOffset);
        }

        /// <summary>
        /// Ignores bounds entirely, so instances with different bounds but the same offset compare
        /// equal to that Vector3.
        /// </summary>
        public readonly bool Equals(Vector3 offset)
        {
            return centerOffset == offset;
        }

        /// <summary>
        /// Standard 17/23 multiply-add combination of the offset hash followed by the bounds hash.
        /// </summary>
        public override readonly int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + centerOffset.GetHashCode();
            hash = hash * 23 + bounds.GetHashCode();
            return hash;
        }
    }
}
