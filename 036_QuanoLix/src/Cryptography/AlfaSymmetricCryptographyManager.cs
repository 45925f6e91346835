using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace QuanoLix.Cryptography
{
    /// <summary>
    /// Encrypts and decrypts strings with a symmetric key, for values that are stored or sent in
    /// text form (database columns, XML attributes, JSON values, URL parameters).
    /// </summary>
    /// <remarks>
    /// The text form is Base64 of: a format byte, a 16 byte IV, the AES-256-CBC cipher text and an
    /// HMAC-SHA256 tag over all of these. The AES and HMAC keys are derived from the built-in
    /// default secret and the key given by the caller, so an empty key means the default key.
    /// Unless a random IV is asked for, the IV is derived from the key and the data, so equal data
    /// encrypted with an equal key gives equal text: callers compare stored values in SQL with the
    /// encrypted form of a constant, and use a fresh key where the output must differ on every write.
    /// Decryption checks the tag first and throws a <see cref="CryptographicException"/> for text
    /// that was not produced by this class with the same key, or was changed afterwards.
    /// Every encrypted text is non-empty (an empty or null plain text is encrypted like any
    /// other); an empty or null text, an unset value (a login detail's REPO_PASSWORD_ID before
    /// the user's first login, which TorlafenUser.ReadFromInstance decrypts), decrypts to "".
    /// </remarks>
    public static class AlfaSymmetricCryptographyManager
    {
        /// <summary>
        /// Attribute that marks an element whose content was encrypted by <see cref="EncryptXML"/>.
        /// </summary>
        private const string EncryptedAttribute = "Encrypted";

        private const byte FormatVersion = 1;
        private const int IvLength = 16;
        private const int TagLength = 32;

        /// <summary>
        /// Built-in secret from which the default key (and, combined with a caller key, every
        /// other key) is derived.
        /// </summary>
        private const string DefaultSecret = "QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.DefaultKey";

        private static readonly byte[] _masterKey = ComputeSha256(Encoding.UTF8.GetBytes(DefaultSecret));

        /// <summary>
        /// Encrypts a string with the default key.
        /// </summary>
        /// <param name="aData">plain text</param>
        /// <returns>encrypted text (Base64)</returns>
        public static string EncryptDataToString(string aData)
        {
            return EncryptDataToString(aData, "", false);
        }

        /// <summary>
        /// Encrypts a string with the given key.
        /// </summary>
        /// <param name="aData">plain text</param>
        /// <param name="aKey">key; null or empty means the default key</param>
        /// <returns>encrypted text (Base64)</returns>
        public static string EncryptDataToString(string aData, string aKey)
        {
            return EncryptDataToString(aData, aKey, false);
        }

        /// <summary>
        /// Encrypts a string with the given key.
        /// </summary>
        /// <param name="aData">plain text; null is encrypted as an empty string</param>
        /// <param name="aKey">key; null or empty means the default key</param>
        /// <param name="bRandomIV">true: a random IV is used, so the output differs on every call;
        /// false: equal data and key give equal output</param>
        /// <returns>encrypted text (Base64)</returns>
        public static string EncryptDataToString(string aData, string aKey, bool bRandomIV)
        {
            byte[] encKey;
            byte[] macKey;
            DeriveKeys(aKey, out encKey, out macKey);

            byte[] plain = Encoding.UTF8.GetBytes(aData ?? "");
            byte[] iv = new byte[IvLength];
            if (bRandomIV)
            {
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(iv);
                }
            }
            else
            {
                // Synthetic IV: a MAC of the plain text, so the output depends only on key and data.
                byte[] siv = ComputeHmac(macKey, Concat(new byte[] { 0 }, plain));
                Buffer.BlockCopy(siv, 0, iv, 0, IvLength);
            }

            byte[] cipher;
            using (Aes aes = CreateAes(encKey, iv))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
            }

            byte[] body = Concat(new byte[] { FormatVersion }, iv, cipher);
            byte[] tag = ComputeHmac(macKey, body);
            return Convert.ToBase64String(Concat(body, tag));
        }

        /// <summary>
        /// Decrypts a string encrypted with the default key.
        /// </summary>
        /// <param name="aData">encrypted text</param>
        /// <returns>plain text</returns>
        public static string DecryptDataFromString(string aData)
        {
            return DecryptDataFromString(aData, "");
        }

        /// <summary>
        /// Decrypts a string encrypted with the given key.
        /// </summary>
        /// <param name="aData">encrypted text</param>
        /// <param name="aKey">key used to encrypt; null or empty means the default key</param>
        /// <returns>plain text</returns>
        /// <exception cref="CryptographicException">the text is not valid encrypted data for this key</exception>
        public static string DecryptDataFromString(string aData, string aKey)
        {
            if (string.IsNullOrEmpty(aData))
            {
                return "";
            }

            byte[] raw;
            try
            {
                raw = Convert.FromBase64String(aData.Trim());
            }
            catch (FormatException ex)
            {
                throw new CryptographicException("The data is not in encrypted form.", ex);
            }

            // format byte + IV + at least one AES block + tag
            if (raw.Length < 1 + IvLength + 16 + TagLength || raw[0] != FormatVersion)
            {
                throw new CryptographicException("The data is not in encrypted form.");
            }

            byte[] encKey;
            byte[] macKey;
            DeriveKeys(aKey, out encKey, out macKey);

            int bodyLength = raw.Length - TagLength;
            byte[] body = new byte[bodyLength];
            Buffer.BlockCopy(raw, 0, body, 0, bodyLength);
            byte[] tag = new byte[TagLength];
            Buffer.BlockCopy(raw, bodyLength, tag, 0, TagLength);

            if (!FixedTimeEquals(ComputeHmac(macKey, body), tag))
            {
                throw new CryptographicException("The encrypted data is invalid or the key is wrong.");
            }

            byte[] iv = new byte[IvLength];
            Buffer.BlockCopy(body, 1, iv, 0, IvLength);
            int cipherLength = bodyLength - 1 - IvLength;

            byte[] plain;
            using (Aes aes = CreateAes(encKey, iv))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                plain = decryptor.TransformFinalBlock(body, 1 + IvLength, cipherLength);
            }
            return Encoding.UTF8.GetString(plain);
        }

        /// <summary>
        /// Encrypts, with the default key, the content of every element of an XML document whose
        /// name is in the given list, and marks those elements with an Encrypted="true" attribute.
        /// Other elements stay readable. The stream is read from its start and rewritten in place
        /// (UTF-8); its length is set to the new document.
        /// </summary>
        /// <param name="aStream">seekable, writable stream holding the XML document</param>
        /// <param name="anElementNames">names of the elements whose content is encrypted</param>
        public static void EncryptXML(Stream aStream, IEnumerable<string> anElementNames)
        {
            HashSet<string> names = new HashSet<string>(anElementNames);
            XmlDocument doc = LoadXml(aStream);
            foreach (XmlElement element in GetElements(doc))
            {
                if (names.Contains(element.Name) && element.GetAttribute(EncryptedAttribute) != "true")
                {
                    string encrypted = EncryptDataToString(element.InnerXml);
                    element.InnerText = encrypted;
                    element.SetAttribute(EncryptedAttribute, "true");
                }
            }
            SaveXml(doc, aStream);
        }

        /// <summary>
        /// Decrypts the content of every element that <see cref="EncryptXML"/> marked as encrypted
        /// and removes the mark. The stream is read from its start and rewritten in place (UTF-8);
        /// its length is set to the new document.
        /// </summary>
        /// <param name="aStream">seekable, writable stream holding the XML document</param>
        /// <exception cref="CryptographicException">an encrypted element is invalid</exception>
        public static void DecryptXML(Stream aStream)
        {
            XmlDocument doc = LoadXml(aStream);
            foreach (XmlElement element in GetElements(doc))
            {
                if (element.GetAttribute(EncryptedAttribute) == "true")
                {
                    string decrypted = DecryptDataFromString(element.InnerText);
                    element.RemoveAttribute(EncryptedAttribute);
                    element.InnerXml = decrypted;
                }
            }
            SaveXml(doc, aStream);
        }

        private static XmlDocument LoadXml(Stream aStream)
        {
            aStream.Position = 0;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(aStream, settings))
            {
                doc.Load(reader);
            }
            return doc;
        }

        private static List<XmlElement> GetElements(XmlDocument doc)
        {
            // A copy, because the loop changes the content of the elements.
            List<XmlElement> elements = new List<XmlElement>();
            foreach (XmlNode node in doc.GetElementsByTagName("*"))
            {
                elements.Add((XmlElement)node);
            }
            return elements;
        }

        private static void SaveXml(XmlDocument doc, Stream aStream)
        {
            byte[] bytes;
            using (MemoryStream buffer = new MemoryStream())
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = new UTF8Encoding(false);
                using (XmlWriter writer = XmlWriter.Create(buffer, settings))
                {
                    doc.Save(writer);
                }
                bytes = buffer.ToArray();
            }
            aStream.Position = 0;
            aStream.Write(bytes, 0, bytes.Length);
            aStream.SetLength(bytes.Length);
        }

        private static void DeriveKeys(string aKey, out byte[] encKey, out byte[] macKey)
        {
            string key = aKey ?? "";
            encKey = ComputeHmac(_masterKey, Encoding.UTF8.GetBytes("enc\0" + key));
            macKey = ComputeHmac(_masterKey, Encoding.UTF8.GetBytes("mac\0" + key));
        }

        private static Aes CreateAes(byte[] key, byte[] iv)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;
            aes.IV = iv;
            return aes;
        }

        private static byte[] ComputeHmac(byte[] key, byte[] data)
        {
            using (HMACSHA256 hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(data);
            }
        }

        private static byte[] ComputeSha256(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(data);
            }
        }

        private static byte[] Concat(params byte[][] parts)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                foreach (byte[] part in parts)
                {
                    stream.Write(part, 0, part.Length);
                }
                return stream.ToArray();
            }
        }

        private static bool FixedTimeEquals(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
            {
                return false;
            }
            int diff = 0;
            for (int i = 0; i < a.Length; i++)
            {
                diff |= a[i] ^ b[i];
            }
            return diff == 0;
        }
    }
}
