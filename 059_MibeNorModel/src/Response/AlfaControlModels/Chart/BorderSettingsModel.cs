/*
 * Border settings for a chart element. Each side is switched on or off by its own nullable flag,
 * and DashStyle holds one of the DashStyle_ constants.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class BorderSettingsModel
    {
        public const string DashStyle_Solid = "solid";
        public const string DashStyle_LongDash = "longDash";
        public const string DashStyle_Dash = "dash";
        public const string DashStyle_Dot = "dot";

        public bool? Bottom { get; set; }        

        public string Color { get; set; }

        public bool? Left { get; set; }

        public int? Opacity { get; set; }

        public bool? Right { get; set; }

        public bool? Top{ get; set; }

        public bool? Visible { get; set; }

        public int? Width { get; set; }

        /// <summary>
        /// The only member with a default, which is DashStyle_Solid; every other member stays null
        /// unless set.
        /// </summary>
        public string DashStyle { get; set; } = DashStyle_Solid;
    }
}
