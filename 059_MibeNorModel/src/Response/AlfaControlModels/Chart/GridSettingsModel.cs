/*
 * Grid line settings. Every member is nullable, so null marks a value left unset.
 */
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class GridSettingsModel
    {
        public string Color { get; set; }

        public int? Opacity { get; set; }

        public bool? Visible { get; set; }

        public int? Width { get; set; }
    }
}
