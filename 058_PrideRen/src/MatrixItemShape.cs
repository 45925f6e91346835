/*
 * Matrix item shapes numbered from 1, so Default is 1 and RoundedRectangle is 5.
 */
namespace PrideRen
{
  public enum MatrixItemShape
  {
    Default = 1,
    ArrowRight,
    ArrowLeft,
    Circle,
    RoundedRectangle
  }
}
