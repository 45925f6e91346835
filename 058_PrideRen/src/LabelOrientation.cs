/*
 * Label orientations numbered from 1: Auto is 1, Vertical 2, Diagonal 3; zero matches no member.
 */
namespace PrideRen
{
  public enum LabelOrientation
  {
    Auto = 1,
    Vertical,
    Diagonal
  }
}
