/*
 * Whether a matrix cell image is drawn as background or as foreground.
 */
namespace PrideRen
{
  public enum MatrixCellImageType
  {
    Background,
    Foreground
  }
}
