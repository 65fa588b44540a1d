using System.Collections.Generic;

namespace ZALRAZO.Unity.XR.Highlight
{
    /// <summary>
    /// Plain int keys without boxing, for the outline data map.
    /// </summary>
    internal class IntComparer : IEqualityComparer<int>
    {
        public bool Equals(int x, int y) => x == y;
        public int GetHashCode(int obj) => obj;
    }
}
