/*
 * Numbers the chart kinds a business chart report can draw, each with a Description attribute
 * holding its display text. Values start at one and skip 18, 20 and 22, so code that reads these
 * by number cannot assume a contiguous range.
 */
using AlfaCore;
using PrideRen;
using ObdaLix;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using QuanoLix;

namespace ITPlanSolution
{
   public enum BusinessChartReportType
   {
      [Description("Pie Chart")]
      PieChart = 1,
      [Description("Line Chart")]
      LineChart = 2,
      [Description("Bar Chart")]
      BarChart = 3,
      [Description("Radar Chart")]
      RadarChart = 4,
      [Description("Radar Chart Line")]
      RadarChartLine = 5,
      [Description("Polar Chart")]
      PolarChart = 6,
      [Description("Area Chart")]
      AreaChart = 7,
      [Description("Multilevel Pie Chart")]
      MultiLevelPieChart = 8,
      [Description("Water Fall Chart")]
      WaterFallChart = 9,
      [Description("Doughnut Chart")]
      DoughnutChart = 10,
      [Description("Combination Chart")]
      CombinationChart = 11,
      [Description("Spline Chart")]
      SplineChart = 12,
      [Description("Spline Area Chart")]
      SplineAreaChart = 13,
      /// <summary>
      /// The member name says Diagram while the display text says Chart, so matching on display
      /// text has to read the attribute, not the name.
      /// </summary>
      [Description("Sunburst Chart")]
      SunburstDiagram = 14,
      [Description("Scatter Chart")]
      ScatterChart = 15,
      [Description("Stacked Bar Chart")]
      StackedBar = 16,
      /// <summary>
      /// Only the display text and name mark this as vertical; StackedBar at 16 names no
      /// orientation.
      /// </summary>
      [Description("Stacked Bar Chart (Vertical)")]
      StackedBarVertical = 17,
      /// <summary>
      /// 19 follows 17, leaving 18 unused.
      /// </summary>
      [Description("Shaded Scatter Chart")]
      ShadedScatter = 19,
      // the chart types the business chart designers switch on (or refuse) apart from the others
      [Description("Box and Whisker Chart")]
      BoxAndWhisker = 21,
      /// <summary>
      /// 23 follows 21, leaving 22 unused.
      /// </summary>
      [Description("Stacked Bar Chart with Percentages")]
      StackedBarChartWithPercentages = 23,
      [Description("Bubble Scatter Plot")]
      BubbleScatterplot = 24,
      [Description("Bullet Chart")]
      Bullet = 25,
      [Description("Candlesticks Chart")]
      Candlesticks = 26,
      [Description("Dual Axis Combination Chart")]
      DualAxisCombination = 27,
      [Description("Radial Chart")]
      Radial = 28,
      [Description("Funnel Chart")]
      Funnel = 29,
      [Description("Parallel Box Chart")]
      ParallelBox = 30,
      /// <summary>
      /// Bubble at 31 is a separate member from BubbleScatterplot at 24.
      /// </summary>
      [Description("Bubble Chart")]
      Bubble = 31
   }
}
