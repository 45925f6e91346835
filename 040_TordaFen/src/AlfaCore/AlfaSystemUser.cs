/*
 * Holds one system user's profile, role flags and encrypted credentials, and moves them between a
 * dataset row and a model-source instance. ReadFromDatabase fills every field from one row and
 * then loads permissions for the row's reference. SaveIntoDatabase writes the same fields back and
 * saves permissions under Reference, which stays AlfaReference.Empty unless it is read or set.
 * SetPassword produces the salt, password and API hash together, and GetPlainPassword and the two
 * Check methods decrypt them again, so all three must come from the same SetPassword call or the
 * same stored row.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using System;
using System.Diagnostics.Eventing.Reader;
using System.Security;

namespace AlfaCore
{
    public class AlfaSystemUser
    {
        public static string CLASS_NAME = "ALFA_SYSTEM_USER";

        public const string PROP_USERNAME = "USER_NAME";
        public const string PROP_FIRSTNAME = "FIRSTNAME";
        public const string PROP_LASTNAME = "LASTNAME";
        public const string PROP_EMAIL = "EMAIL";
        public const string PROP_ROLES = "ROLES";
        public const string PROP_PASSWORD = "PASSWORD";
        public const string PROP_SALT = "PASSWORD_ID";
        public const string PROP_APIHASH = "USER_HASH";
        public const string PROP_APITOKENDURATION = "APITOKENDURATION";


        public AlfaReference Reference { get; set; } = AlfaReference.Empty;
        public string UserName { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string Email { get; set; } = "";
        /// <summary>
        /// Default of 20 minutes-or-units as stored; ReadFromDatabase also falls back to 20 when
        /// the stored value is negative.
        /// </summary>
        public int ApiTokenDuration { get; set; } = 20;
        public string EncSalt { get; private set; }
        public string EncPassword { get; private set; }
        public string EncApiHash { get; private set; }
        public AlfaSystemRoles Roles { get; set; }
        /// <summary>
        /// Maps onto the REST bit of Roles: true ORs it in, false clears only that bit and keeps
        /// every other role.
        /// </summary>
        public bool HasApiAccess
        {
            get => Roles.HasFlag(AlfaSystemRoles.REST);
            set
            {
                if (value)
                    Roles |= AlfaSystemRoles.REST;
                else
                    Roles &= (~AlfaSystemRoles.REST);
            }
        }
        public string DbUserName { get; set; }
        public AlfaUserPermissions UserPermissions = new AlfaUserPermissions();

        public void ReadFromDatabase(AlfaModelSource ms, AlfaDataSet ds, int iRow)
        {
            Reference = ds[iRow].Reference;
            // Upper-cased with the invariant culture on read, so a stored "jdoe" becomes "JDOE"
            // and SaveIntoDatabase writes that form back.
            UserName = ds.GetString(iRow, PROP_USERNAME).ToUpperInvariant();
            FirstName = ds.GetString(iRow, PROP_FIRSTNAME);
            LastName = ds.GetString(iRow, PROP_LASTNAME);
            Email = ds.GetString(iRow, PROP_EMAIL);
            EncSalt = ds.GetString(iRow, PROP_SALT);
            EncPassword = ds.GetString(iRow, PROP_PASSWORD);
            EncApiHash = ds.GetString(iRow, PROP_APIHASH);
            ApiTokenDuration = ds.GetInt(iRow, PROP_APITOKENDURATION);
            // Only negative values are replaced; zero is kept as stored.
            if (ApiTokenDuration < 0)
                ApiTokenDuration = 20;

            // Roles are stored as the enum's ToString text (see SaveIntoDatabase), which
            // Enum.TryParse reads back, including comma-separated flag names; unparsable or empty
            // text gives None instead of an exception.
            if (Enum.TryParse(ds.GetString(iRow, PROP_ROLES), out AlfaSystemRoles roles))
                Roles = roles;
            else
                Roles = AlfaSystemRoles.None;

            UserPermissions = AlfaUserPermissions.ReadFromDatabase(ms, Reference);
        }

        public void SaveIntoDatabase(AlfaModelSource ms, AlfaInstance anInst)
        {            
            ms.Context.PutValue(anInst, PROP_USERNAME, UserName);
            ms.Context.PutValue(anInst, PROP_FIRSTNAME, FirstName);
            ms.Context.PutValue(anInst, PROP_LASTNAME, LastName);
            ms.Context.PutValue(anInst, PROP_EMAIL, Email);
            ms.Context.PutValue(anInst, PROP_SALT, EncSalt);
            ms.Context.PutValue(anInst, PROP_PASSWORD, EncPassword);
            ms.Context.PutValue(anInst, PROP_APIHASH, EncApiHash);
            ms.Context.PutValue(anInst, PROP_APITOKENDURATION, ApiTokenDuration);
            ms.Context.PutValue(anInst, PROP_ROLES, Roles.ToString());

            UserPermissions.SaveIntoDatabase(ms, Reference);
        }

        public void SetPassword(string plainPassword, string plainApi)
        {
            // One fresh salt is shared by the password and the API value so GetPlainPassword can
            // decrypt both with the single stored salt; the salt itself is stored through the same
            // manager without a salt argument.
            var salt = AlfaGuid.New();
            EncPassword = AlfaSymmetricCryptographyManager.EncryptDataToString(plainPassword, salt, true);
            EncApiHash = AlfaSymmetricCryptographyManager.EncryptDataToString(plainApi, salt, true);
            EncSalt = AlfaSymmetricCryptographyManager.EncryptDataToString(salt, "", false);
        }

        public (string password, string apihash) GetPlainPassword()
        {
            // Reverses SetPassword: the salt is decrypted first and then used for both values, so
            // a mismatched EncSalt breaks both checks at once.
            var salt = AlfaSymmetricCryptographyManager.DecryptDataFromString(EncSalt);
            var plainPassword = AlfaSymmetricCryptographyManager.DecryptDataFromString(EncPassword, salt);
            var plainApiHash = AlfaSymmetricCryptographyManager.DecryptDataFromString(EncApiHash, salt);            
            return (plainPassword, plainApiHash);
        }

        public bool CheckPassword(string checkPlainPassword)
        {
            var pass = GetPlainPassword();
            // Case-sensitive ordinal comparison of the decrypted password; every call decrypts all
            // three stored values again, and a null decrypted password throws here instead of
            // returning false.
            return pass.password.Equals(checkPlainPassword);
        }

        public bool CheckApiHash(string checkPlainApiHash)
        {
            var pass = GetPlainPassword();
            // Same path as CheckPassword but compares the decrypted API hash.
            return pass.apihash.Equals(checkPlainApiHash);
        }
    }
}
