namespace QuanoLix
{
    #region TextOrientation

    /// <summary>
    /// Byte-backed; the four directions step around in quarter turns.
    /// </summary>
    public enum TextOrientation : byte
    {
        LeftToRight = 0,
        TopToBottom = 1,
        RightToLeft = 2,
        BottomToTop = 3,
        RotatedByAngle90 = 6,
        RotatedByAngle270 = 7,
        VerticalRtoL = 12,
        VerticalRotatedRight = 13,
        VerticalLtoR = 14,
        Standard = 15,
        Mixed = 16,
        Horizontal_180 = 17,
        HorizontalRotated180 = 18,
        Flip = 19,
        Degrees90 = 20,
        Degrees270 = 21,
    }

    #endregion
}
