/*
 * Builds an encrypted connection description for parser tests from the current runtime alias. The
 * alias fields are copied into a ConnectionStringDetails and adjusted for Oracle or MsSql. That
 * object is serialized to JSON with Newtonsoft.Json, then AES-encrypted and Base64-encoded by
 * CryptoProvider. CryptoProvider keeps its key text, salt text and derived algorithm in static
 * fields shared by all instances, and every encrypt or decrypt runs under one static lock.
 * DeSerializeConnection is the JSON counterpart of Serialize; decrypting first is left to the
 * caller.
 */
using AlfaCore;
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace EvlaVex.ParserTests
{
    /// <summary>
    /// A plain field bag serialized as JSON; the public field names become the JSON property names,
    /// so renaming one changes the shape of the encrypted payload.
    /// </summary>
    public class ConnectionStringDetails
    {
        public string DbType = "MsSql"; // "Oracle" or "MSSql"
        public string Server;
        public string Database;
        public string DbUser;
        public string DbPassword;
        public int OraclePort = 1521;
    }

    internal class CryptoProvider
    {
        private static string _keyStr = "<encryption-key-placeholder>";
        private static string _saltStr = "<encryption-salt-placeholder>";
        private static readonly object LockObject = new();
        private static System.Security.Cryptography.SymmetricAlgorithm _symmetricAlgorithm;

        /// <summary>
        /// Overwrites the shared static key and salt strings, which take effect only if Init has
        /// not yet derived the algorithm in this process.
        /// </summary>
        public CryptoProvider(string key, string salt)
        {
            _keyStr = key;
            _saltStr = salt;
        }
        /// <summary>
        /// Derives the AES key and IV once, under the lock; the null check makes later calls return
        /// at once, so the key and salt held at first use stay in force.
        /// </summary>
        private void Init()
        {
            lock (LockObject)
            {
                if (_symmetricAlgorithm != null)
                    return;

                _symmetricAlgorithm = System.Security.Cryptography.Aes.Create();
                var saltByteArray = System.Text.Encoding.UTF8.GetBytes(_saltStr);
                var passwordAndSaltDerivedBytes = new System.Security.Cryptography.Rfc2898DeriveBytes(_keyStr, saltByteArray);

                // The key and then the IV are taken from the same derived byte stream, 32 then 16
                // bytes, so swapping these two lines would change both values and break decryption
                // of existing data.
                _symmetricAlgorithm.Key = passwordAndSaltDerivedBytes.GetBytes(32);
                _symmetricAlgorithm.IV = passwordAndSaltDerivedBytes.GetBytes(16);
            }
        }

        private byte[] EncryptDataBytes(string plainData)
        {
            Init();
            lock (LockObject)
            {
                System.Security.Cryptography.ICryptoTransform encryptor = null;
                try
                {
                    encryptor = _symmetricAlgorithm.CreateEncryptor();
                    using (var msEncrypt = new System.IO.MemoryStream())
                    {
                        using (var csEncrypt = new System.Security.Cryptography.CryptoStream(msEncrypt, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                        {
                            var encryptedBytes = System.Text.Encoding.UTF8.GetBytes(plainData);
                            csEncrypt.Write(encryptedBytes, 0, encryptedBytes.Length);
                            // Writes the final padded block before ToArray; without it the last
                            // block would be missing from the result.
                            csEncrypt.FlushFinalBlock();
                            return msEncrypt.ToArray();
                        }
                    }
                }
                finally
                {
                    encryptor?.Dispose();
                }
            }
        }

        public string EncryptData(string plainData)
        {
            // Null or empty input yields an empty string rather than ciphertext, matching how
            // DecryptData handles empty input.
            if (string.IsNullOrEmpty(plainData)) return "";
            var encryptedBytes = EncryptDataBytes(plainData);
            return Convert.ToBase64String(encryptedBytes);
        }

        private string DecryptDataBytes(byte[] encryptedData)
        {
            if (encryptedData == null) throw new ArgumentNullException(nameof(encryptedData));
            if (encryptedData.Length == 0) throw new ArgumentException("Value cannot be an empty collection.", nameof(encryptedData));

            Init();
            lock (LockObject)
            {
                var decryptor = _symmetricAlgorithm.CreateDecryptor();
                try
                {
                    using (var msDecrypt = new System.IO.MemoryStream(encryptedData))
                    {
                        using (var csDecrypt = new System.Security.Cryptography.CryptoStream(msDecrypt, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                        {
                            // Ciphertext is the plaintext padded up to the block size, so the
                            // plaintext never exceeds this buffer; for example, 20 UTF-8 bytes
                            // encrypt to 32, and the loop stops at 20 when the stream ends.
                            var buffer = new byte[encryptedData.Length];
                            var count = 0;
                            int read;
                            while (count < buffer.Length && (read = csDecrypt.Read(buffer, count, buffer.Length - count)) > 0)
                                count += read;
                            return System.Text.Encoding.UTF8.GetString(buffer, 0, count);
                        }
                    }
                }
                finally
                {
                    decryptor.Dispose();
                }
            }
        }

        internal string DecryptData(string encryptedData)
        {
            if (string.IsNullOrEmpty(encryptedData)) return "";
            // Invalid Base64 throws FormatException here, before any decryption.
            var encryptedBytes = Convert.FromBase64String(encryptedData);
            return DecryptDataBytes(encryptedBytes);
        }
    }

    public static class ParserTestHelper
    {
        public static string GetConnectionString()
        {
            AlfaMSAlias alias = AlfaRunTimeEnv.Alias;
            // Key and salt are both the executing assembly's version string, so data encrypted by
            // one build version decrypts only with the same version.
            string keysalt = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            CryptoProvider crypto = new CryptoProvider(keysalt, keysalt);
            ConnectionStringDetails details = new ConnectionStringDetails
            {
                Server = alias.DatabasePath,
                Database = alias.DatabaseName,
                DbUser = alias.DatabaseUserName,
                DbPassword = alias.DatabaseUserPassword
            };
            // Oracle replaces server and database with the host and service name; the MsSql branch
            // keeps the path and name copied above.
            if (alias.DatabaseDriver == AlfaDbDriverType.Oracle)
            {
                if (int.TryParse(alias.DatabasePort, out int port))
                {
                    details.OraclePort = port;
                }
                else details.OraclePort = 1521;
                details.Server = alias.DatabaseHost;
                details.Database = alias.DatabaseService;
                details.DbType = "Oracle";
            }
            else
            {
                details.DbType = "MsSql";
            }
            string obj = Serialize(details);
            return crypto.EncryptData(obj);
        }

        public static string Serialize(this ConnectionStringDetails details)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(details);
        }

        public static ConnectionStringDetails DeSerializeConnection(this string details)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<ConnectionStringDetails>(details);
        }
    }
}
