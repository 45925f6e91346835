// Stand-in for Aspose.Tasks views (paid licence, not to use): View, GanttChartView and their timescale tiers.
using Aspose.Tasks.Visualization;

namespace Aspose.Tasks
{
    public class View
    {
        public ViewScreen Screen { get; set; }
    }

    public class TimescaleTier
    {
        public TimescaleUnit Unit { get; set; } = TimescaleUnit.Weeks;
    }

    public class GanttChartView : View
    {
        public GanttChartView()
        {
            Screen = ViewScreen.Gantt;
        }

        public TimescaleTier TopTimescaleTier { get; } = new TimescaleTier { Unit = TimescaleUnit.Months };

        public TimescaleTier MiddleTimescaleTier { get; } = new TimescaleTier { Unit = TimescaleUnit.Weeks };

        public TimescaleTier BottomTimescaleTier { get; } = new TimescaleTier { Unit = TimescaleUnit.Days };
    }
}
