using System.Collections.Generic;
using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// Data behind one radar chart: the axis values (one spoke each) and the series. Both start
    /// empty rather than null, as in AlfaBarchartData.
    /// </summary>
    public class AlfaRadarchartData
    {
        private List<AlfaRadarchartSerie> series = new List<AlfaRadarchartSerie>();
        private AlfaObjectArray xAxis = new AlfaObjectArray();

        public AlfaObjectArray XAxis
        {
            get { return xAxis; }
            set { xAxis = value; }
        }

        public List<AlfaRadarchartSerie> Series
        {
            get { return series; }
            set { series = value; }
        }
    }
}
