#if !NETCOREAPP
namespace System;

using System.Security.Cryptography;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>RandomNumberGenerator.GetInt32</c>, which
/// the core calls to draw password lengths and digits; newer frameworks ship it. Draws a uniformly
/// distributed value from the cryptographic generator, rejecting the draws above the largest
/// multiple of the range so that no value is favoured.
/// </summary>
internal static class RandomNumberGeneratorGetInt32
{
    extension(RandomNumberGenerator)
    {
        public static int GetInt32(int toExclusive)
        {
            if (toExclusive <= 0)
                throw new ArgumentOutOfRangeException(nameof(toExclusive), "The upper bound must be greater than zero.");
            return GetInt32(0, toExclusive);
        }

        public static int GetInt32(int fromInclusive, int toExclusive)
        {
            if (fromInclusive >= toExclusive)
                throw new ArgumentException("The range is empty: fromInclusive must be less than toExclusive.");

            uint range = (uint)((long)toExclusive - fromInclusive);
            // Largest multiple of range that fits in 2^32; draws at or above it are discarded.
            ulong limit = (1UL << 32) - ((1UL << 32) % range);
            byte[] bytes = new byte[4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                while (true)
                {
                    rng.GetBytes(bytes);
                    uint value = BitConverter.ToUInt32(bytes, 0);
                    if (value < limit)
                        return (int)(fromInclusive + (long)(value % range));
                }
            }
        }
    }
}
#endif
