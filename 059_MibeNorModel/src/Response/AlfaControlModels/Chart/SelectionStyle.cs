/*
 * Selection appearance: border settings, a color string and a nullable size.
 */
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class SelectionStyle
    {
        public BorderSettingsModel BorderSettings { get; set; }

        public string Color { get; set; }

        public int? Size { get; set; }
    }
}
