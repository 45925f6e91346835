// Stand-in for DevExtreme.AspNet.Mvc's widget option enums (not served by NuGet): written to JSON in
// camel case as the DevExtreme widgets expect.
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace DevExtreme.AspNet.Mvc
{
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public enum GridStartEditAction
    {
        Click,
        DblClick
    }

    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public enum ResizeHandle
    {
        Top,
        Bottom,
        Left,
        Right,
        All
    }

    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public enum SelectionMode
    {
        Single,
        Multiple
    }

    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public enum SliderTooltipShowMode
    {
        Always,
        OnHover
    }

    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public enum TextBoxMode
    {
        Email,
        Password,
        Search,
        Tel,
        Text,
        Url
    }
}
