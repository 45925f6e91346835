using System.Text.Json.Serialization;

namespace PrideRen
{
    public class TorlafenCombinationchartItem : TorlafenSvgBusinessGraphicItem
    {
        public TorlafenCombinationchartItem()
        {
        }

        /// <summary>
        /// Null means the point has no value.
        /// </summary>
        public double? Value { get; set; }
    }
}
