/*
 * Axis label settings: font, format, indent from the tick, overlapping behavior and visibility.
 */
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class LabelModel
    {
        public const string OverlappingBehavior_Hide = "hide";
        public const string OverlappingBehavior_None = "none";
        public ChartFontModel Font { get; set; }
        public string Format { get; set; }
        public int? IndentFromTick { get; set; }
        /// <summary>
        /// Starts as "none". Setting OverlappingBehavior_Hide gives "hide", and any other string is
        /// accepted as well.
        /// </summary>
        public string OverlappingBehavior { get; set; } = OverlappingBehavior_None;
        public bool? Visible { get; set; }
    }
}
