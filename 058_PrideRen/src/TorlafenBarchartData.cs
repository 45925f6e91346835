/*
 * Holds the input for a bar chart: its series, its labels and its x-axis values, each starting as
 * an empty array that a property can replace.
 */
using MibeNor;
using QuanoLix;

namespace PrideRen
{
    public class AlfaBarchartData
    {
        private AlfaBarchartSerieArray series = new AlfaBarchartSerieArray();
        private AlfaStrArray labels = new AlfaStrArray();
        private AlfaObjectArray xAxis = new AlfaObjectArray();

        public AlfaBarchartData()
        {
        }

        public AlfaBarchartData(AlfaStrArray aLabels)
        {
            // Replaces the empty default labels array with the one given.
            labels = aLabels;
        }

        public AlfaObjectArray XAxis { 
            get => xAxis;
            set => xAxis = value; }

        public AlfaBarchartSerieArray Series {
            get => series;
            set => series = value;
        }
        public AlfaStrArray Labels {
            get => labels;
            set => labels = value;
        }
    }
}
