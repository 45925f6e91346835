using System;
using System.Security.Cryptography;
using System.Text;

namespace QuanoLix
{
    /// <summary>
    /// Salted password hashing for stored user passwords (PBKDF2 with HMAC-SHA256).
    /// A password is stored as a pair: the hash and the random salt it was made with.
    /// </summary>
    public static class AlfaPasswordCryptoUtils
    {
        private const int SaltLength = 16;
        private const int HashLength = 32;
        private const int Iterations = 100000;

        /// <summary>
        /// Hashes a new password with a freshly generated random salt.
        /// </summary>
        /// <param name="aPlainPassword">plain password</param>
        /// <param name="aSalt">the generated salt (Base64), to be stored beside the hash</param>
        /// <returns>the salted hash (Base64)</returns>
        public static string EncryptNewPassword(string aPlainPassword, out string aSalt)
        {
            byte[] saltBytes = new byte[SaltLength];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(saltBytes);
            }
            aSalt = Convert.ToBase64String(saltBytes);
            return Convert.ToBase64String(ComputeHash(aPlainPassword, aSalt));
        }

        /// <summary>
        /// Checks a plain password against a stored salt and hash.
        /// </summary>
        /// <param name="aPlainPassword">plain password to check</param>
        /// <param name="aSalt">stored salt</param>
        /// <param name="aHashedPassword">stored hash</param>
        /// <returns>true if the password hashed with the salt gives the stored hash</returns>
        public static bool Equals(string aPlainPassword, string aSalt, string aHashedPassword)
        {
            if (string.IsNullOrEmpty(aSalt) || string.IsNullOrEmpty(aHashedPassword) || Encoding.UTF8.GetByteCount(aSalt) < 8)
            {
                return false;
            }

            byte[] stored;
            try
            {
                stored = Convert.FromBase64String(aHashedPassword);
            }
            catch (FormatException)
            {
                return false;
            }

            byte[] computed = ComputeHash(aPlainPassword, aSalt);
            if (stored.Length != computed.Length)
            {
                return false;
            }
            int diff = 0;
            for (int i = 0; i < computed.Length; i++)
            {
                diff |= computed[i] ^ stored[i];
            }
            return diff == 0;
        }

        private static byte[] ComputeHash(string aPlainPassword, string aSalt)
        {
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(aPlainPassword ?? "", Encoding.UTF8.GetBytes(aSalt), Iterations, HashAlgorithmName.SHA256))
            {
                return pbkdf2.GetBytes(HashLength);
            }
        }
    }
}
