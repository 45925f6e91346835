/*
 * Holds the scale settings for a gauge: the numeric range, how ticks and minor ticks are spaced
 * and styled, how labels are formatted, and where the scale sits.
 */
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class ScaleModel
    {
        public const string VerticalOrientation_Bottom = "bottom";
        public const string VerticalOrientation_Center = "center";
        public const string VerticalOrientation_Top = "top";
        /// <summary>
        /// Gauge scale; an unset StartValue or EndValue leaves the range up to the widget.
        /// </summary>
        public bool? AllowDecimals { get; set; }
        public double? EndValue { get; set; }
        public LabelModel Label { get; set; }
        public MinorTickModel MinorTick { get; set; }
        public int? MinorTickInterval { get; set; }
        public int? ScaleDivisionFactor { get; set; }
        public double? StartValue { get; set; }
        public TickModel Tick { get; set; }
        public int? TickInterval { get; set; }
        /// <summary>
        /// Takes one of the three constants above as a plain string; other values are not rejected
        /// here.
        /// </summary>
        public string VerticalOrientation { get; set; }
        public int? Offset { get; set; }
    }
}
