using System;

namespace PrideRen;

public partial class AlfaBarchartGraphics
{
    /// <summary>
    /// How the bars of several series at one label are placed: beside each other, stacked on
    /// top of each other, one behind another, or as filled areas.
    /// </summary>
    public enum BarSeriesPlacementType
    {
        Beside = 0,
        Stacked = 1,
        Overlapped = 2,
        Area = 3,
    }

    /// <summary>True when the bars run horizontally (categories on the vertical axis).</summary>
    public bool Horizontal { get; set; }

    /// <summary>The caption of the category axis.</summary>
    public string XAxisName { get; set; } = "";

    /// <summary>The caption of the value axis.</summary>
    public string YAxisName { get; set; } = "";

    /// <summary>Each bar shows the running total of its series up to its label.</summary>
    public bool CumulativeValues { get; set; }

    /// <summary>The number format of the values shown on the bars (e.g. "#0"); empty: as they are.</summary>
    public string ValueTagFormat { get; set; } = "";

    /// <summary>The placement of the bars of several series at one label.</summary>
    public BarSeriesPlacementType BarSeriesPlacement { get; set; } = BarSeriesPlacementType.Beside;

    /// <summary>True when the values are written horizontally on the bars; false turns them upright.</summary>
    public bool ValueTagHorizontal { get; set; } = true;

    /// <summary>The smallest and the largest value of the bars (Double.MinValue: not set), as for the line chart.</summary>
    public double MinValue { get; set; } = Double.MinValue;
    public double MaxValue { get; set; } = Double.MinValue;

    /// <summary>
    /// The theme based background color, ex: "var(--torlafen-background-color-primary);", as for the line chart.
    /// </summary>
    public string ThemeBasedBackgroundColor { get; set; }

    /// <summary>The axes and plot settings written into the chart definition.</summary>
    public AlfaSvgChartBusinessGraphics.AxesAndPlotAppearanceDescr AxesAndPlotAppearance { get; set; } = new();
}
