// Stand-in for DevExpress.XtraCharts.ViewType (not served by NuGet): the series views the pivot chart
// offers (one per SolnoLor.DevExpressPivotGrid.ChartType).
namespace DevExpress.XtraCharts
{
    public enum ViewType
    {
        Bar, StackedBar, FullStackedBar, SideBySideFullStackedBar, Bar3D, StackedBar3D, FullStackedBar3D,
        ManhattanBar, SideBySideStackedBar3D, SideBySideFullStackedBar3D, Point, Bubble, Line, StackedLine,
        FullStackedLine, StepLine, Spline, ScatterLine, SwiftPlot, Line3D, StackedLine3D, FullStackedLine3D,
        StepLine3D, Spline3D, Area, StackedArea, FullStackedArea, StackedStepArea, FullStackedStepArea,
        StepArea, SplineArea, StackedSplineArea, FullStackedSplineArea, Area3D, StackedArea3D,
        FullStackedArea3D, StepArea3D, SplineArea3D, StackedSplineArea3D, FullStackedSplineArea3D,
        RangeBar, SideBySideRangeBar, RangeArea, RangeArea3D, Pie, Doughnut, NestedDoughnut, Pie3D,
        Doughnut3D, Funnel, Funnel3D, RadarPoint, RadarLine, ScatterRadarLine, RadarArea, RadarRangeArea,
        Stock, CandleStick, Gantt, SideBySideGantt
    }
}
