/*
 * Orientation plus start and end angles for a chart's geometry. Orientation is a free string, and
 * the two constants give its named values.
 */
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class GeometryModel
    {
        public const string Orientation_Horizontal = "horizontal";
        public const string Orientation_Vertical = "vertical";

        public string Orientation { get; set; }
        public int? EndAngle { get; set; }
        public int? StartAngle { get; set; }
    }
}
