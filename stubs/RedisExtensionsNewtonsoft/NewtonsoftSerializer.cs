// Stand-in for StackExchange.Redis.Extensions.Newtonsoft's NewtonsoftSerializer (not served by
// NuGet): only the members this product calls; the JSON work is done by Newtonsoft.Json.
using System.Text;
using Newtonsoft.Json;
using StackExchange.Redis.Extensions.Core;

namespace StackExchange.Redis.Extensions.Newtonsoft
{
    /// <summary>
    /// Stores Redis values as UTF-8 JSON written by Json.NET.
    /// </summary>
    public class NewtonsoftSerializer : ISerializer
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        private readonly JsonSerializerSettings settings = new JsonSerializerSettings();

        public byte[] Serialize<T>(T item)
        {
            return Utf8.GetBytes(JsonConvert.SerializeObject(item, typeof(T), settings));
        }

        public T Deserialize<T>(byte[] serializedObject)
        {
            if (serializedObject == null || serializedObject.Length == 0)
            {
                return default(T);
            }

            return JsonConvert.DeserializeObject<T>(Utf8.GetString(serializedObject), settings);
        }
    }
}
