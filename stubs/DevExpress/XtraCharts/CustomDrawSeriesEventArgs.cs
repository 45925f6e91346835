// Stand-in for DevExpress.XtraCharts.CustomDrawSeriesEventArgs (not served by NuGet): the series about
// to be drawn.
using System;

namespace DevExpress.XtraCharts
{
    public delegate void CustomDrawSeriesEventHandler(object sender, CustomDrawSeriesEventArgs e);

    public class CustomDrawSeriesEventArgs : EventArgs
    {
        public CustomDrawSeriesEventArgs(Series series)
        {
            Series = series;
        }

        public Series Series { get; }
    }
}
