/*
 * One pie slice: a label, a value and a color, with the value held as a string.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class PieChartItemModel
    {
        public string Label { get; set; }

        public string Value { get; set; }

        public string Color { get; set; }
    }
}
