/*
 * Legend marker shapes: a plain circle, a gradient circle, or a rectangle.
 */
namespace PrideRen
{
  public enum LegendItemType
  {
    Circle,
    GradientCircle,
    Rectangle
  }
}
