// Stand-in for the chart behind a DevExpress chart control (DevExpress.XtraCharts.Native.IChartContainer,
// DevExpress.XtraCharts.Printing.PrintSizeMode; not served by NuGet): its print options.
namespace DevExpress.XtraCharts.Printing
{
    public enum PrintSizeMode
    {
        None,
        Stretch,
        Zoom
    }
}

namespace DevExpress.XtraCharts.Native
{
    using DevExpress.XtraCharts.Printing;

    public interface IChartContainer
    {
        Chart Chart { get; }
    }

    public class Chart
    {
        public ChartOptionsPrint OptionsPrint { get; } = new ChartOptionsPrint();
    }

    public class ChartOptionsPrint
    {
        public PrintSizeMode SizeMode { get; set; }
    }
}
