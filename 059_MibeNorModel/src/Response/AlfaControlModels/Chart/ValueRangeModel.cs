/*
 * Range container settings: background, orientations, offset, palette, width and an array of
 * colored ranges. It also holds the Ranges and SubValueData types used by PlainChartModel.
 */
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class RangeContainerModel
    {
        public string BackgroundColor { get; set; }
        public string HorizontalOrientation { get; set; }
        public int? Offset { get; set; }
        public string[] Palette { get; set; }
        public Ranges[] Ranges { get; set; }
        public string VerticalOrientation { get; set; }
        public int? Width { get; set; }
        public string Orientation { get; set; }
    }

    public class Ranges
    {
        public string Color { get; set; }
        public double? EndValue { get; set; }
        /// <summary>
        /// StartValue and EndValue are separate nullable doubles, so a range can have only one end
        /// set.
        /// </summary>
        public double? StartValue { get; set; }
    }

    public class SubValueData
    {
        /// <summary>
        /// The key member keeps its lowercase name and is a double?, paired with a caption string.
        /// </summary>
        public double? key { get; set; }
        public string Caption { get; set; }
    }
}
