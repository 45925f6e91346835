namespace PrideRen
{
    /// <summary>
    /// Where a side panel (SubView) opens. The names go to the client as they are
    /// (SubViewModel.Position), so LeftTop ... RightBottom equal the anchors of ViewPositionType and
    /// of MibeNor's PositionType.
    /// </summary>
    public enum PositionType
    {
        Left,
        Right,
        LeftTop,
        RightTop,
        LeftBottom,
        RightBottom,
        Relative,
        slideFromLeftOfTopBar,
        slideFromRightOfTopBar
    }
}
