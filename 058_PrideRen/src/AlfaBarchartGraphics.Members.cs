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
}
