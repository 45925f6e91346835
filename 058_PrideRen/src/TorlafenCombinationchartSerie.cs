/*
 * Describes one combination chart series: its items, how it is drawn, mapped to a lowercase type
 * name, and which Y axis it uses.
 */
using FlexCel.Core;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace PrideRen
{
    public class AlfaCombinationchartSerie : AlfaSvgBusinessGraphicSerie
    {
        public AlfaCombinationchartSerie()
        {
        }

        /// <summary>
        /// Starts as an empty array, so PropagateColor on a new series changes nothing.
        /// </summary>
        public IList<AlfaCombinationchartItem> Items { get; set; } = new AlfaCombinationchartItem[0];

        public void PropagateColor()
        {
            // Only items with an empty Color take the series color; items with their own color
            // keep it.
            foreach (AlfaCombinationchartItem item in Items.Where(item => item.Color.IsEmpty))
            {
                item.Color = color;
            }
        }

        public enum YAxisType
        {
            Primary,
            Secondary
        }

        public string GetFusionSeriesChartTypeName()
        {
            // Bar, the default, and any unlisted value map to "column".
            switch (ChartType)
            {
                case ChartTypes.Line:
                    return "line";

                case ChartTypes.Area:
                    return "area";

                default:
                    return "column";
            }
        }

        public enum ChartTypes
        {
            Line = 1,
            Area = 2,
            Bar = 3,
        }

        public ChartTypes ChartType { get; set; } = ChartTypes.Bar;
        public YAxisType ParentYAxis { get; set; }
    }
}
