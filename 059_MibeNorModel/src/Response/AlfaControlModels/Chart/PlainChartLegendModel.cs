/*
 * Legend placement and appearance: alignment, inside or outside position, item text side, title,
 * visibility and font. Each placement string has its own group of constants holding the allowed
 * values.
 */
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class PlainChartLegendModel
    {
        public const string HorizontalAlignment_Left = "left";
        public const string HorizontalAlignment_Center = "center";
        public const string HorizontalAlignment_Right = "right";

        public const string VerticalAlignment_Top = "top";
        public const string VerticalAlignment_Bottom = "bottom";

        public const string Position_Inside = "inside";
        public const string Position_Outside = "outside";

        /// <summary>
        /// Left and right repeat the strings of the horizontal alignment constants, but this group
        /// belongs to ItemTextPosition.
        /// </summary>
        public const string ItemTextPosition_Left = "left";
        public const string ItemTextPosition_Right = "right";
        public const string ItemTextPosition_Bottom = "bottom";
        public const string ItemTextPosition_Top = "top";

        /// <summary>
        /// By default the legend is centered horizontally, sits at the bottom and outside, and
        /// places item text on the right.
        /// </summary>
        public string HorizontalAlignment { get; set; } = HorizontalAlignment_Center;
        public string VerticalAlignment { get; set; } = VerticalAlignment_Bottom;
        public string Position { get; set; } = Position_Outside;
        public string ItemTextPosition { get; set; } = ItemTextPosition_Right;
        public TitleModel Title { get; set; }

        /// <summary>
        /// This is a plain bool, so Visible reads false until it is set.
        /// </summary>
        public bool Visible { get; set; }

        public ChartFontModel Font { get; set; }
    }
}
