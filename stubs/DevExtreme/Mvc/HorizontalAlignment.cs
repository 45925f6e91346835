// Stand-in for DevExtreme.AspNet.Mvc's HorizontalAlignment option enum (not served by NuGet);
// written to JSON in camel case as the widgets expect.
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace DevExtreme.AspNet.Mvc
{
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public enum HorizontalAlignment
    {
        Center,
        Left,
        Right
    }
}
