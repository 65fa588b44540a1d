namespace ZALRAZO.Core.Encryption
{
    public static class HashFunctions
    {
        /// <summary>
        /// Combines the hash codes of the values in order (null counts as 0), so the same values give the same hash
        /// within one run and a different order gives another hash.
        /// </summary>
        public static int ComputeGenericHash(params object[] values)
        {
            unchecked
            {
                int hash = 17;
                foreach (object v in values)
                    hash = hash * 31 + (v == null ? 0 : v.GetHashCode());
                return hash;
            }
        }
    }
}
