/*
 * Compares byte arrays by content, with a hash that agrees with that comparison so arrays can key
 * dictionaries and sets.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace QuanoLix.Comparers
{
    /// <summary>
    /// byte[]*'ının birbiriyle eşleştiğini anlamak için kullanılan kıyası
    /// </summary>
    public class ByteArrayEqualityComparer : System.Collections.Generic.IEqualityComparer<byte[]>
    {
        /// <inheritdoc />
        public bool Equals(byte[]? x, byte[]? y)
        {
            // A null argument makes SequenceEqual throw ArgumentNullException.
            return x.SequenceEqual(y);
        }

        /// <inheritdoc />
        public int GetHashCode([DisallowNull] byte[] obj)
        {
            unchecked
            {
                // Polynomial hash seeded with 17 and multiplied by 31 per byte, wrapping on
                // overflow: [1, 2] gives 17*31+1 = 528, then 528*31+2 = 16370; an empty array
                // gives 17.
                int hash = 17;
                foreach (byte b in obj)
                    hash = hash * 31 + b;
                return hash;
            }
        }
    }
}
