/*
 * Deep-copies any value by serializing it to JSON with Json.NET and reading it back with embedded
 * type names; a null source returns default.
 */
using Newtonsoft.Json;
using System;

namespace Briritor.Extensions.Core.ChatBot.Common
{
    public static class Extensions
    {
        public static T DeepClone<T>(this T source)
        {
            if (source == null)
            {
                return default(T);
            }

            // TypeNameHandling.All keeps derived runtime types; Replace stops collections created
            // in constructors from gaining duplicate items.
            var deserializeSettings = new JsonSerializerSettings
            {
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                TypeNameHandling = TypeNameHandling.All
            };

            var serialized = JsonConvert.SerializeObject(source, deserializeSettings);
            return JsonConvert.DeserializeObject<T>(serialized, deserializeSettings);
        } 
    }
}
