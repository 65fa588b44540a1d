/*
 * Treats two FamilyData as equal when both are null or both have the same hash value; a null and a
 * non-null are never equal.
 */
#nullable enable
using System.Collections.Generic;

namespace ZALRAZO.Unity
{
    public class FamilyDataEqualityComparer : IEqualityComparer<FamilyData>
    {
        public bool Equals(FamilyData f1, FamilyData f2)
        {
            return f2 == null && f1 == null || f1 != null && f2 != null && f1.hash == f2.hash;
        }

        public int GetHashCode(FamilyData f)
        {
            return f.GetHashCode();
        }
    }
}
