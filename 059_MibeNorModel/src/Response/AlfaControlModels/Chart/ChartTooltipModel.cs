/*
 * Tooltip settings: an on/off switch, font, border, color and location strings, and an arrow
 * length.
 */
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class ChartTooltipModel
    {
        public bool Enabled { get; set; }

        public ChartFontModel Font { get; set; }

        public BorderSettingsModel BorderSettings { get; set; }

        public string Color { get; set; }

        public string Location { get; set; }

        /// <summary>
        /// Starts at 0 rather than null, so an unset arrow length reads as zero.
        /// </summary>
        public int? ArrowLength { get; set; } = 0;
    }
}
