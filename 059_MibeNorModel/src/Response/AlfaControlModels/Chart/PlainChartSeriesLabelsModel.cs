/*
 * Series label settings with defaults: background "none", position inside and overlapping behavior
 * "stagger". Visible is a plain bool and reads false until it is set.
 */
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class PlainChartSeriesLabelsModel
    {
        public const string Position_Inside = "inside";
        public const string Position_Outside = "outside";

        public ChartFontModel Font { get; set; }

        public string BackgroundColor { get; set; } = "none";

        public string Position { get; set; } = Position_Inside;

        public bool Visible { get; set; }

        /// <summary>
        /// A newly created connector starts with color #6e737a, while its width and visibility stay
        /// null.
        /// </summary>
        public SeriesConnectorModel Connector { get; set; }

        public int? RotationAngle { get; set; }

        public string OverlappingBehavior { get; set; } = "stagger";

        /// <summary>
        /// Both offsets are nullable, and null leaves them unset.
        /// </summary>
        public int? HorizontalOffset { get; set; }
        public int? VerticalOffset { get; set; }
    }
}
