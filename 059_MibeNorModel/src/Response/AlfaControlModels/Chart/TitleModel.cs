/*
 * Carries a title for a chart, a legend or a value axis: its text, font and alignment, and how
 * long text wraps or overflows.
 */
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class TitleModel
    {
        /// <summary>
        /// Allowed overflow modes for long title text.
        /// </summary>
        public const string TextOverflow_Ellipsis = "ellipsis";
        public const string TextOverflow_Hide = "hide";
        public const string TextOverflow_None = "none";
        public string Text { get; set; }
        public ChartFontModel Font { get; set; }
        public string HorizontalAlignment { get; set; }
        /// <summary>
        /// No default, so it stays null unless set to one of the three constants.
        /// </summary>
        public string TextOverflow { get; set; }
        public string VerticalAlignment { get; set; }
        public string WordWrap { get; set; }
    }
}
