/*
 * Holds a line chart's x-axis values and its list of series. CreateNewSerie builds a series and
 * registers it in one step. IsEmpty reports the chart empty when it has no series or when every
 * series is empty by its own rule.
 */
using QuanoLix;

namespace PrideRen
{
public class AlfaLinechartData
    {
        private AlfaObjectArray xAxis = new AlfaObjectArray();
        private AlfaLineChartSerieArray series = new AlfaLineChartSerieArray();

        public AlfaLinechartData()
        {
        }

        public AlfaObjectArray XAxis
        {
            get { return xAxis; }
            set { xAxis = value; }
        }

        public AlfaLineChartSerieArray Series
        {
            get { return series; }
            set { series = value; }
        }

        public AlfaLineChartSerie CreateNewSerie(string aName)
        {
            AlfaLineChartSerie res = new AlfaLineChartSerie(aName);
            series.Add(res);
            return res;
        }

        /// <summary>
        /// Returns false as soon as one series has a nonzero, non-missing value.
        /// </summary>
        public bool IsEmpty()
        {
            if (series.Count == 0)
                return true;
            for (int i = 0; i < series.Count; i++)
            {
                if (!series[i].IsEmpty())
                    return false;
            }
            return true;
        }
    }
}
