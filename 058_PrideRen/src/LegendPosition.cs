namespace PrideRen
{
  /// <summary>
  /// Where the legend is placed relative to the chart.
  /// </summary>
  public enum LegendPosition
  {
    Right,
    Below,
    /// Names that the callers use for Below; Left has no member of its own and is the default Right.
    Bottom = Below, Left = Right,
  }
}
