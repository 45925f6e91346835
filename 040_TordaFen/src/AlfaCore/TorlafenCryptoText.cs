/*
 * Encrypts text with AES into a file and decrypts it back from a file, a byte array or any stream,
 * using either the caller's key and vector or the instance defaults. Text is stored as UTF-16
 * (Encoding.Unicode) lines. Encryption splits the text with AlfaStrArray.SetFromText and writes
 * each line; decryption reads the lines back and joins them with ToText. Decryption failures are
 * logged and give an empty or partial string, while encryption failures propagate to the caller.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using QuanoLix;

namespace AlfaCore
{
    public class AlfaCryptoText
    {   //   32 bytes  = 256 bits, placeholder key
        private readonly byte[] _defKey = new byte[32];

        //   16 bytes  = 128 bits, placeholder vector
        private readonly byte[] _defVector = new byte[16];
               
        public void EncryptTextToFile(string aData, string aFileName)
        {
            EncryptTextToFile(aData, aFileName, _defKey, _defVector);
        }

        /// <summary>
        /// aKey must be a valid AES key length (16, 24 or 32 bytes) and anIv 16 bytes, or
        /// CreateEncryptor throws.
        /// </summary>
        public void EncryptTextToFile(string aData, string aFileName, byte[] aKey, byte[] anIv)
        {
            using var fStream = File.Open(aFileName, File.Exists(aFileName) ? FileMode.Truncate : FileMode.CreateNew);

            using var aesProvider = Aes.Create();

               // Disposal runs in reverse declaration order. The writer flushes into the crypto
               // stream, which then writes the final padded block before the file closes.
               // Reordering these declarations would leave the file without its last block.
               using var cryptoStream = new CryptoStream(fStream, aesProvider.CreateEncryptor(aKey, anIv),
                                                       CryptoStreamMode.Write);
                using var strWriter = new StreamWriter(cryptoStream, System.Text.Encoding.Unicode);

                // The text is split into lines by TorlafenStrArray and written back with WriteLine
                // line endings.
                var lArray = new AlfaStrArray();

                lArray.SetFromText(aData);

                for (var ii = 0; ii < lArray.Count; ++ii)
                    strWriter.WriteLine(lArray[ii]);
        }

        /// <summary>
        /// Uses the same default key and vector as the two-argument EncryptTextToFile, so that
        /// method's output can be decrypted from its bytes.
        /// </summary>
        public string DecryptText(byte[] bytes)
        {
            MemoryStream lStream = null;
            try
            {
                lStream = new MemoryStream(bytes);
                return DecryptTextFromStream(lStream, _defKey, _defVector);
            }
            finally
            {
                if (lStream != null) lStream.Close();
            }
        }


        public string DecryptTextFromFile(string aFileName)  //default keys  
        {
            return DecryptTextFromFile(aFileName, _defKey, _defVector);
        }

        public string DecryptTextFromFile(string aFileName, byte[] aKey, byte[] anIv)
        {
            FileStream lStream = null;
            try
            {
                // A missing file throws and is caught below, so it gives an empty result.
                lStream = File.Open(aFileName, FileMode.Open, FileAccess.Read);
                return DecryptTextFromStream(lStream, aKey, anIv);
            }
            catch (Exception lEx)
            {
                // Errors such as a missing or unreadable file are logged as errors and give an
                // empty string.
                LogHelper.WriteError(LogSubjects.Exception, "DecryptTextFromFile Error : " + lEx.Message, lEx);
                return "";
            }
            finally
            {
                if (lStream != null) lStream.Close();
            }
        }
        public string DecryptTextFromStream(Stream aStream, byte[] aKey, byte[] anIv)
        {
            try
            {
                var lArray = new AlfaStrArray();
                using (var lAesProvider = Aes.Create())
                {
                    using (var lCryptoStream = new CryptoStream(aStream,
                                                                lAesProvider.CreateDecryptor(aKey, anIv),
                                                                CryptoStreamMode.Read))
                    {
                        using (var lStrReader = new StreamReader(lCryptoStream, System.Text.Encoding.Unicode))
                        {
                            // An exception while reading lines is logged, and the lines read
                            // before it are still joined and returned.
                            try
                            {
                                for (;;)
                                {
                                    var lStr = lStrReader.ReadLine();
                                    if (lStr == null)
                                        break;
                                    lArray.Add(lStr);
                                }
                            }
                            catch (Exception lEx)
                            {
                                LogHelper.WriteError(LogSubjects.Exception, "DecryptTextFromStream Error : " + lEx.Message, lEx);
                            }
                        }
                    }
                }
                return lArray.ToText();
            }
            catch (Exception lEx)
            {
                // Errors outside the read loop, such as creating the decryptor with a key of the
                // wrong size, are logged at info level and give an empty string.
                LogHelper.WriteInfo(LogSubjects.Exception, $"A Cryptographic error occurred: {lEx}");
                return "";
            }
        }
    }
}
