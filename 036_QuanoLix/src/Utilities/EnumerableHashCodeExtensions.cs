using System.Collections.Generic;

namespace QuanoLix.Utilities
{
    /// <summary>
    /// Combines the hash codes of several values into one, e.g. for an IEqualityComparer of a
    /// value made of several parts.
    /// </summary>
    public static class EnumerableHashCodeExtensions
    {
        /// <summary>
        /// One hash code for the sequence of hash codes; the order of the codes counts. Null or an
        /// empty sequence gives the seed 17.
        /// </summary>
        public static int GetCombinedHashCode(this IEnumerable<int> hashCodes)
        {
            unchecked
            {
                int hash = 17;
                if (hashCodes != null)
                {
                    foreach (int code in hashCodes)
                        hash = hash * 31 + code;
                }
                return hash;
            }
        }
    }
}
