using QuanoLix;

namespace PrideRen
{
public class TorlafenLinechartData
    {
        private TorlafenObjectArray xAxis = new TorlafenObjectArray();
        private TorlafenLineChartSerieArray series = new TorlafenLineChartSerieArray();

        public TorlafenLinechartData()
        {
        }

        public TorlafenObjectArray XAxis
        {
            get { return xAxis; }
            set { xAxis = value; }
        }

        public TorlafenLineChartSerieArray Series
        {
            get { return series; }
            set { series = value; }
        }

        /// <summary>
        /// Appends to the current Series list and returns the new serie so it can be filled after
        /// it is added.
        /// </summary>
        public TorlafenLineChartSerie CreateNewSerie(string aName)
        {
            TorlafenLineChartSerie res = new TorlafenLineChartSerie(aName);
            series.Add(res);
            return res;
        }

        /// <summary>
        /// Empty when there are no series or every series is empty, so a chart holding only zero or
        /// missing points counts as empty.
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
