using MibeNor;
using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// Data behind one bar chart. Series, labels and x-axis values all start empty rather than
    /// null.
    /// </summary>
    public class TorlafenBarchartData
    {
        private TorlafenBarchartSerieArray series = new TorlafenBarchartSerieArray();
        private TorlafenStrArray labels = new TorlafenStrArray();
        private TorlafenObjectArray xAxis = new TorlafenObjectArray();

        public TorlafenBarchartData()
        {
        }

        /// <summary>
        /// Only the labels are replaced; series and x-axis values stay empty.
        /// </summary>
        public TorlafenBarchartData(TorlafenStrArray aLabels)
        {
            labels = aLabels;
        }

        public TorlafenObjectArray XAxis { 
            get => xAxis;
            set => xAxis = value; }

        public TorlafenBarchartSerieArray Series {
            get => series;
            set => series = value;
        }
        public TorlafenStrArray Labels {
            get => labels;
            set => labels = value;
        }
    }
}
