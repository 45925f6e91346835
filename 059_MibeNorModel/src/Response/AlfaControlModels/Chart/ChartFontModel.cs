/*
 * Font for chart text. A new instance has color #6e737a, size 12 and weight 400, while Family and
 * Opacity start null.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class ChartFontModel
    {
        public string Family { get; set; }

        public string Color { get; set; } = "#6e737a";

        public int? Opacity { get; set; }

        public int Size { get; set; } = 12;

        public int Weight { get; set; } = 400;
    }
}
