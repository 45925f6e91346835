/*
 * Text slots of a matrix item numbered from 1: caption, details, then the four corners.
 */
namespace PrideRen
{
  public enum MatrixTextItemType
  {
    Caption = 1,
    Details,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
  }
}
