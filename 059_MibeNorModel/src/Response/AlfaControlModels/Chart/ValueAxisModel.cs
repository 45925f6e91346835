/*
 * Settings for one value axis: title, visual range, grid, minor grid, labels, tick interval, name,
 * position, color and maximum value margin.
 */
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class ValueAxisModel
    {
        public TitleModel Title { get; set; }
        /// <summary>
        /// Each entry is a double?, so a slot can hold null, as in { 0, null }.
        /// </summary>
        public double?[] VisualRange { get; set; }
        public bool? Visible { get; set; }
        public int? Width { get; set; }
        public bool? AllowDecimals { get; set; }
        public GridSettingsModel Grid { get; set; }
        public int? TickInterval { get; set; }
        public MinorGrid MinorGrid { get; set; }
        public string Name { get; set; }
        public string Position { get; set; }
        public LabelModel Label { get; set; }
        public string Color { get; set; }
        public double? MaxValueMargin { get; set; }
    }
}
