/*
 * Lists placement options: the four corners, top and bottom centre, and relative placement.
 */
namespace PrideRen.Expand
{
  public enum PositionType
  {
    LeftTop,
    RightTop,
    LeftBottom,
    RightBottom,
    Relative,
    TopCenter,
    BottomCenter
  }
}
