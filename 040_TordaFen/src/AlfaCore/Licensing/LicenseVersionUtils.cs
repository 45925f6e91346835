using System;
using System.IO;
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Utilities;
using Newtonsoft.Json;

namespace AlfaCore.Licensing
{
    public static class LicenseUtils
    {
        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string SerializeObject(object anObj)
        {
            return SerializeObject(anObj, false);
        }

        public static string SerializeObject(object anObj, bool bWriteEmptyValues)
        {
            var nullValueHandling = (bWriteEmptyValues ? NullValueHandling.Include : NullValueHandling.Ignore);

            return JsonConvert.SerializeObject(
                anObj,
                Formatting.Indented,
                new JsonSerializerSettings
                {
                    NullValueHandling = nullValueHandling
                }
            );
        }

        public static LicenseVersion ReadKeyHeader(string encodedKey)
        {
            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    using (var writer = new StreamWriter(memoryStream))
                    {
                        var lic = AlfaSymmetricCryptographyManager.DecryptDataFromString(encodedKey);
                        writer.Write(lic);
                        writer.Flush();
                        memoryStream.Position = 0;
                        return DeserializeObject<LicenseVersion>(lic);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
                return new LicenseVersion { Version = KeyVersion.V0 };
            }
        }

        /// <summary>
        /// The header of a licence string (the part before its "."): the key version, encrypted;
        /// ReadKeyHeader reads it back.
        /// </summary>
        public static string WriteKeyHeader(LicenseVersion lic)
        {
            return AlfaSymmetricCryptographyManager.EncryptDataToString(Encode(lic));
        }

        /// <summary>
        /// Would read the licence a licence string holds. Licence strings are encrypted with a key
        /// that any caller knows (the machine name, or the database path and name), so no licence
        /// is read from them: every key is refused (null).
        /// </summary>
        public static IAlfaLicense ReadLicense(string key, string encKey)
        {
            return null;
        }

        public static string Encode(LicenseVersion lic)
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DateFormatHandling = DateFormatHandling.IsoDateFormat
            };

            return JsonConvert.SerializeObject(lic, settings);
        }

        public static LicenseVersion Decode(string strLic)
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DateFormatHandling = DateFormatHandling.IsoDateFormat
            };

            return JsonConvert.DeserializeObject<LicenseVersion>(strLic, settings);
        }
    }
}
