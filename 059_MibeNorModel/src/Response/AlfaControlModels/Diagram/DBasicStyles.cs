/*
 * Style data for diagram items, written with Newtonsoft.Json under short property names. A basic
 * style groups pen attributes, a brush, text attributes and an opacity. The brush can also be
 * built from a fixed set of defaults.
 */
using Newtonsoft.Json;

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DBasicStyle
    {
        [JsonProperty(PropertyName = "penAttr")]
        public DPenAttributes PenAttr { get; set; }

        /// <summary>
        /// Unlike its siblings, Brush has no explicit JSON name, so its JSON name follows whatever
        /// serializer settings are in use.
        /// </summary>
        public DBrush Brush { get; set; }

        [JsonProperty(PropertyName = "tAttr")]
        public DTextAttributes TAttr { get; set; }

        /// <summary>
        /// Nullable, so an unset opacity stays null rather than becoming 0.
        /// </summary>
        [JsonProperty(PropertyName = "opacity")]
        public double? Opacity { get; set; }
    }

    public class DBrush
    {
        [JsonProperty(PropertyName = "SC")]
        public string SC { get; set; }

        [JsonProperty(PropertyName = "MC")]
        public string MC { get; set; }

        [JsonProperty(PropertyName = "EC")]
        public string EC { get; set; }

        [JsonProperty(PropertyName = "R")]
        public float? R { get; set; }

        [JsonProperty(PropertyName = "type")]
        public int? Type { get; set; }

        /// <summary>
        /// Builds a new brush on each read, so a caller may change the returned object without
        /// affecting later defaults.
        /// </summary>
        public static DBrush Default
        {
            get
            {
                return new DBrush()
                {
                    Type = 1,
                    SC = "white",
                    MC = "silver",
                    EC = "darkgrey",
                    R = 0.33f
                };
            }
        }
    }
}
