/*
 * Label settings for a chart axis. DisplayMode and WordWrap take one of the string constants
 * declared here, and Font nests a ChartFontModel that brings its own defaults.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class AxisLabelsModel
    {
        public const string DisplayMode_Standard = "standard";
        public const string DisplayMode_Rotate = "rotate";
        public const string DisplayMode_Stagger = "stagger";

        public const string WordWrap_Normal = "normal";
        public const string WordWrap_BreakWord = "breakWord";
        public const string WordWrap_None = "none";

        /// <summary>
        /// Has no default, so it stays null until one of the DisplayMode_ constants is assigned.
        /// </summary>
        public string DisplayMode { get; set; }

        public string OverlappingBehavior { get; set; }

        public ChartFontModel Font { get; set; }

        public string WordWrap { get; set; }
        
        public int? RotationAngle { get; set; }

        public int? IndentFromAxis { get; set; }
        public bool? Visible { get; set; }   
    }
}
