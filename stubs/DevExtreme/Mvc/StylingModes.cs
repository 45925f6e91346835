// Stand-in for DevExtreme.AspNet.Mvc's option enums (not served by NuGet): the values that the
// client models pass to the DevExtreme widgets; written to JSON in camel case as the widgets expect.
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace DevExtreme.AspNet.Mvc
{
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public enum ButtonStylingMode
    {
        Text,
        Outlined,
        Contained
    }

    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public enum EditorStylingMode
    {
        Outlined,
        Underlined,
        Filled
    }
}
