using System;

namespace QuanoLix.Cryptography
{
    /// <summary>
    /// Base-36 text (digits 0-9 and letters a-z): random identifiers safe for file names, HTML ids
    /// and SQL literals, and the check that a text holds nothing else.
    /// </summary>
    public static class Base36Utility
    {
        private const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

        /// <summary>
        /// Returns a new GUID written in base 36: the 128 bits of a new GUID as one number, 25
        /// lower-case characters (zero-padded), so every call gives a different text.
        /// </summary>
        public static string CreateBase36Guid()
        {
            byte[] bytes = Guid.NewGuid().ToByteArray();
            // The 16 bytes are divided by 36 repeatedly (big-endian long division); each
            // remainder is one digit, lowest first. 36^25 > 2^128, so 25 digits hold any value.
            char[] result = new char[25];
            for (int pos = result.Length - 1; pos >= 0; pos--)
            {
                int remainder = 0;
                for (int i = 0; i < bytes.Length; i++)
                {
                    int current = (remainder << 8) | bytes[i];
                    bytes[i] = (byte)(current / 36);
                    remainder = current % 36;
                }
                result[pos] = Digits[remainder];
            }
            return new string(result);
        }

        /// <summary>
        /// Returns true when aValue is not empty and holds base-36 characters only (0-9, a-z,
        /// A-Z), so it can be placed into SQL text or a path without escaping.
        /// </summary>
        public static bool ValidBase36(string aValue)
        {
            if (String.IsNullOrEmpty(aValue)) return false;
            for (int i = 0; i < aValue.Length; i++)
            {
                char c = aValue[i];
                bool ok = (c >= '0' && c <= '9') || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
                if (!ok) return false;
            }
            return true;
        }
    }
}
