/*
 * Two legend placements, right or below; Right is the zero default.
 */
namespace PrideRen
{
  public enum LegendPosition
  {
    Right,
    Below
  }
}
