/*
 * Encrypts and decrypts text with AES and one fixed IV. Base64 strings use a caller-supplied
 * passphrase, and files use the built-in key. A file holds the UTF-8 bytes of a magic number
 * followed directly by the ciphertext, and DecryptFromFile splits them again on the assumption
 * that the header is 8 bytes. The passphrase overloads stretch or cut the passphrase to 32
 * characters through CalculateKey, so matching encrypt and decrypt calls must get the same
 * passphrase.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FenlaNex.Licensing.General
{
    public static class EncryptionManager
    {
        /// <summary>
        /// Base64 text decoded into the raw AES key for the file methods and the one-argument
        /// DecryptFromBase64.
        /// </summary>
        private const string _key = "BASE64_AES256_KEY_PLACEHOLDER";

        /// <summary>
        /// Sixteen UTF-8 bytes, the AES block size, shared by every encrypt and decrypt call.
        /// </summary>
        private static readonly byte[] _initializationVector = Encoding.UTF8.GetBytes("abcede0123456789");
        
        public static string EncryptToBase64(string data, string key)
        {
            key = CalculateKey(key);
            
            using Aes aes = Aes.Create();

            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = _initializationVector;

            var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

            using var ms = new MemoryStream();

            using var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write);

            // Disposing the writer closes the CryptoStream, which writes the final padded block,
            // so the buffer is read only after this block.
            using (var sw = new StreamWriter(cs))
                sw.Write(data);

            return Convert.ToBase64String(ms.ToArray());
        }

        private static string CalculateKey(string key)
        {
            // Short keys are repeated with # between copies and then cut to 32 characters. For
            // example "abcd" (df = 8) becomes "abcd#abcd#abcd#abcd#abcd#abcd#ab". Keys of 32 or
            // more characters are returned unchanged.
            if (key.Length < 32)
            {
                var df = 32 / key.Length;
                for (int i = 0; i <= df; i++)
                {
                    key = key + "#" + key;
                }

                key = key.Substring(0, 32);
            }

            return key;
        }

        public static void EncryptToFile(string magicNumber, string data, string filePath)
        {
           
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            using Aes aes = Aes.Create();

            aes.Key = Convert.FromBase64String(_key);
            aes.IV = _initializationVector;
            var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            using var stream = new MemoryStream();
            using (var cryptoStream = new CryptoStream(stream, encryptor, CryptoStreamMode.Write))
            using (var encryptedFile = new StreamWriter(cryptoStream))
            {
                encryptedFile.Write(data);
                encryptedFile.Flush();
            }

            // GetBytes writes no byte-order mark, so the header is exactly the UTF-8 bytes of
            // magicNumber; DecryptFromFile reads back 8 of them.
            byte[] magicCodeBytes =  new UTF8Encoding(true).GetBytes(magicNumber);

            using (var fs = File.Create(filePath, 2048, FileOptions.SequentialScan))
            {
                fs.Write(magicCodeBytes, 0, magicCodeBytes.Length);
                fs.Write(stream.ToArray(), 0, (int)stream.Length);

            }
        }

        public static string DecryptFromBase64(string cipherText, string key)
        {
            key = CalculateKey(key);

            // Uses the same 32-character stretching as EncryptToBase64, so text encrypted there
            // with this passphrase decrypts here.
            return DecryptFromBase64(cipherText, Encoding.UTF8.GetBytes(key));
        }

        /// <summary>
        /// Decrypts Base64 text with the licence key, the key licence files are read with (a
        /// licence signature is read with it, never with a key of this build).
        /// </summary>
        public static string DecryptFromBase64(string cipherText)
        {
            return DecryptFromBase64(cipherText, Convert.FromBase64String(_key));
        }

        /// <summary>
        /// Shared by both public overloads; it uses the default mode and padding of Aes.Create, as
        /// the encrypt methods do.
        /// </summary>
        private static string DecryptFromBase64(string cipherText, byte[] key)
        {
            var buffer = Convert.FromBase64String(cipherText);
            using Aes aes = Aes.Create();

            aes.Key = key;
            aes.IV = _initializationVector;

            var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

            using var ms = new MemoryStream(buffer);

            using var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read);

            using StreamReader sr = new StreamReader(cs);
            return sr.ReadToEnd();
        }

        public static (string magicNumber, string data) DecryptFromFile(string filePath)
        {
            int magicCodeLength = 8;

            using (FileStream fs = File.OpenRead(filePath))
            {
                byte[] magicCodeBytes = new byte[magicCodeLength];
                int numRead = fs.Read(magicCodeBytes, 0, magicCodeLength);

                // A file shorter than the 8-byte header skips to the damaged-format exception
                // below.
                if (numRead == 8)
                {
                    Encoding utf8WithBom = new UTF8Encoding(true);

                    string code = utf8WithBom.GetString(magicCodeBytes, 0, magicCodeLength);


                    // Everything after the header is ciphertext.
                    byte[] fileContentBytes = new byte[fs.Length - magicCodeLength];
                    int arrayLength = fileContentBytes.Length;
                    int numBytesToRead = arrayLength;
                    int numBytesRead2 = 0;

                    // Loops until the whole remainder is read; if the file ends early, the unread
                    // tail of the buffer stays zero.
                    while (numBytesToRead > 0)
                    {
                        // read may return anything from 0 to numBytesToRead.
                        int n = fs.Read(fileContentBytes, numBytesRead2, numBytesToRead);

                        // End of the file (unexpected).
                        if (n == 0)
                        {
                            break;
                        }

                        numBytesRead2 += n;
                        numBytesToRead -= n;
                    }

                    using Aes aes = Aes.Create();

                    aes.Key = Convert.FromBase64String(_key);
                    aes.IV = _initializationVector;

                    var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                    using var ms = new MemoryStream(fileContentBytes);
                    using var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read);

                    using StreamReader sr = new StreamReader(cs);

                    return (code, sr.ReadToEnd());
                }
                   
            }

            throw new Exception("Damaged file format");
        }
    }
}
