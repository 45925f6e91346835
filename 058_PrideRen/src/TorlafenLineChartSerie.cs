/*
 * A named line-chart series keeps its points in an item array, where double.MinValue marks a
 * missing point. It can report whether it holds any real data, fill gaps by interpolation and push
 * its color onto every point.
 */
namespace PrideRen
{
    public class AlfaLineChartSerie : AlfaSvgBusinessGraphicSerie
    {
        private AlfaLinechartItemArray items = new AlfaLinechartItemArray();

        public AlfaLineChartSerie(string aName)
            : base(aName)
        {
        }

        public AlfaLineChartSerie(string aName, int aSize)
            : base(aName)
        {
            items = new AlfaLinechartItemArray(aSize);
        }

        public AlfaLinechartItemArray Items
        {
            get { return items; }
            set { items = value; }
        }

        /// <summary>
        /// Counts both missing points and zeros as empty, so a series of only zeros is empty.
        /// </summary>
        public bool IsEmpty()
        {
            if (items.Count == 0)
                return true;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Value != double.MinValue && items[i].Value != 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Each gap is filled from the value just before it and the next non-missing value, with n
        /// the number of steps between them. For example, [2, missing, missing, 8] gives 2+6/3=4,
        /// then 4+4/2=6. Leading and trailing gaps stay missing.
        /// </summary>
        public void Approximate() // I valori nulli vengono approssimati facendo il valore medio tra quelli non nulli adiacenti
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Value == double.MinValue)
                {
                    double left = double.MinValue;
                    if (i > 0)
                        left = items[i - 1].Value;
                    if (left != double.MinValue)
                    {
                        double right = double.MinValue;
                        double n = 1;
                        for (int j = i + 1; j < items.Count; j++)
                        {
                            right = items[j].Value;
                            n++;
                            if (right != double.MinValue) // trovato il prossimo elemento non nullo
                                break;
                        }
                        if (right != double.MinValue)
                        {
                            items[i].Value = left + (right - left) / n;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites any color already set on an item.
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
