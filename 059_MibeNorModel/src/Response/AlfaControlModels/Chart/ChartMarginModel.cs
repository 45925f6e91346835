/*
 * Chart margins for each side as plain integers, each zero unless set.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class ChartMarginModel
    {
        public int Top { get; set; }

        public int Bottom { get; set; }

        public int Left { get; set; }

        public int Right { get; set; }
    }
}
