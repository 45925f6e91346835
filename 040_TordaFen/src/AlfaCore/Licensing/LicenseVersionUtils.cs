using System;
using System.IO;
using QuanoLix;
using QuanoLix.Utilities;
using Newtonsoft.Json;

namespace AlfaCore.Licensing
{
    public static class LicenseVersionUtils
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
                        var lic = LicenseEncoding.DecryptDataFromString(encodedKey);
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
