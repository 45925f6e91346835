/*
 * Holds one data point of a combination chart, with an optional value.
 */
using System.Text.Json.Serialization;

namespace PrideRen
{
    public class AlfaCombinationchartItem : AlfaSvgBusinessGraphicItem
    {
        public AlfaCombinationchartItem()
        {
        }

        public double? Value { get; set; }
    }
}
