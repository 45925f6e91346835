using System.Collections.Generic;

namespace PrideRen
{
    /// <summary>
    /// One series of a radar chart: its points follow the XAxis entries of AlfaRadarchartData.
    /// </summary>
    public class AlfaRadarchartSerie : AlfaSvgBusinessGraphicSerie
    {
        private List<AlfaRadarchartItem> items = new List<AlfaRadarchartItem>();

        public AlfaRadarchartSerie(string aName)
            : base(aName)
        {
        }

        /// <summary>
        /// aSize is the initial capacity of the item list.
        /// </summary>
        public AlfaRadarchartSerie(string aName, int aSize)
            : base(aName)
        {
            items = new List<AlfaRadarchartItem>(aSize);
        }

        public List<AlfaRadarchartItem> Items
        {
            get { return items; }
            set { items = value; }
        }

        /// <summary>
        /// Fills missing points (double.MinValue) with linear steps toward the next known value,
        /// leaving gaps at the start or end missing; the same rule as AlfaLineChartSerie.Approximate,
        /// which the radar graphic calls before rendering a series.
        /// </summary>
        public void Approximate()
        {
            for (int i = 1; i < items.Count; i++)
            {
                if (items[i].Value != double.MinValue)
                    continue;
                double left = items[i - 1].Value;
                if (left == double.MinValue)
                    continue;
                for (int j = i + 1, n = 2; j < items.Count; j++, n++)
                {
                    double right = items[j].Value;
                    if (right != double.MinValue)
                    {
                        items[i].Value = left + (right - left) / n;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites every point's colour with the series colour (called after PreRender picks
        /// a theme colour for the series).
        /// </summary>
        public void PropagateColor()
        {
            for (int i = 0; i < items.Count; i++)
            {
                items[i].Color = color;
            }
        }
    }
}
