namespace PrideRen
{
  public enum MatrixTextItemType
  {
    /// <summary>
    /// Starts at 1; the corner members run 3 to 6.
    /// </summary>
    Caption = 1,
    Details,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,
    /// Names that the callers use for Caption, Details and the corner positions.
    mtiTop = Caption, Text = Details, mtiLeft = Details, DecorationTL = TopLeft, Decoration = TopRight,
    Mandatory = TopLeft, LeftBottom = BottomLeft, FromLeftBottom = BottomLeft, RightBottom = BottomRight, DecorationBR = BottomRight,
  }
}
