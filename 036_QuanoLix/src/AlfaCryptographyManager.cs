using System;
using QuanoLix.Cryptography;

namespace QuanoLix
{
    /// <summary>
    /// Unsalted password form of user accounts created before passwords were stored as salted
    /// hashes (see <see cref="AlfaPasswordCryptoUtils"/>). It is only used to check such old
    /// values at login; the caller then forces a password change, which stores the new form.
    /// </summary>
    public static class AlfaCryptographyManager
    {
        /// <summary>
        /// Encrypts a password with the default key. Equal passwords give equal text, so the
        /// result can be compared with the stored value.
        /// </summary>
        /// <param name="aPlainPassword">plain password</param>
        /// <returns>encrypted password</returns>
        public static string EncryptPasswordToString(string aPlainPassword)
        {
            return AlfaSymmetricCryptographyManager.EncryptDataToString(aPlainPassword ?? "", "", false);
        }

        /// <summary>
        /// Compares two encrypted passwords (ordinal, case-sensitive). An empty value is never a
        /// valid encrypted password, so it matches nothing.
        /// </summary>
        /// <param name="anEncryptedPassword">first encrypted password</param>
        /// <param name="anOtherEncryptedPassword">second encrypted password</param>
        /// <returns>true if both are equal</returns>
        public static bool Equals(string anEncryptedPassword, string anOtherEncryptedPassword)
        {
            if (string.IsNullOrEmpty(anEncryptedPassword) || string.IsNullOrEmpty(anOtherEncryptedPassword))
            {
                return false;
            }
            return string.Equals(anEncryptedPassword, anOtherEncryptedPassword, StringComparison.Ordinal);
        }
    }
}
