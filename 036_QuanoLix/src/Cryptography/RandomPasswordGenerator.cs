using System;
using System.Security.Cryptography;

namespace QuanoLix.Cryptography
{
    /// <summary>
    /// Generates random passwords from a cryptographic random number generator.
    /// </summary>
    public static class RandomPasswordGenerator
    {
        private const string AlphanumericChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        private const string NonAlphanumericChars = "!@#$%^&*()_-+=[{]};:<>|./?";

        /// <summary>
        /// Generates a random password of the given length.
        /// </summary>
        /// <param name="length">number of characters of the password (at least 1)</param>
        /// <param name="numberOfNonAlphanumericCharacters">minimum number of non-alphanumeric
        /// characters (such as @, #, !, %, &amp;) in the password; the other characters are drawn
        /// from letters, digits and these characters</param>
        /// <returns>the generated password</returns>
        public static string GeneratePassword(int length, int numberOfNonAlphanumericCharacters)
        {
            if (length < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }
            if (numberOfNonAlphanumericCharacters < 0 || numberOfNonAlphanumericCharacters > length)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfNonAlphanumericCharacters));
            }

            string allChars = AlphanumericChars + NonAlphanumericChars;
            char[] password = new char[length];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                int nonAlphanumeric = 0;
                for (int i = 0; i < length; i++)
                {
                    char c = allChars[NextInt(rng, allChars.Length)];
                    if (NonAlphanumericChars.IndexOf(c) >= 0)
                    {
                        nonAlphanumeric++;
                    }
                    password[i] = c;
                }

                // Replace random alphanumeric positions until the minimum is reached.
                while (nonAlphanumeric < numberOfNonAlphanumericCharacters)
                {
                    int pos = NextInt(rng, length);
                    if (NonAlphanumericChars.IndexOf(password[pos]) < 0)
                    {
                        password[pos] = NonAlphanumericChars[NextInt(rng, NonAlphanumericChars.Length)];
                        nonAlphanumeric++;
                    }
                }
            }
            return new string(password);
        }

        /// <summary>
        /// Uniformly distributed random number in [0, maxExclusive).
        /// </summary>
        private static int NextInt(RandomNumberGenerator rng, int maxExclusive)
        {
            byte[] buffer = new byte[4];
            uint limit = uint.MaxValue - (uint.MaxValue % (uint)maxExclusive);
            uint value;
            do
            {
                rng.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            }
            while (value >= limit);
            return (int)(value % (uint)maxExclusive);
        }
    }
}
