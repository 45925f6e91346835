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
        Vertical = TopToBottom,
        Horizontal = LeftToRight,
        RotatedByAngle90 = 6,
        RotatedByAngle270 = 7,
        VerticalBottomToTop = BottomToTop,
        UpFromBottom = BottomToTop,
        DownFromTop = TopToBottom,
        VerticalTopToBottom = TopToBottom,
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
        /// Names that the callers use for the four directions (rotated left reads upwards, rotated right downwards).
        Backwards = RightToLeft, Reverse_Horizontal = RightToLeft, Down = TopToBottom, RotatedRight = TopToBottom,
        ROTATED_VERTICAL = TopToBottom, fuVerticalText = TopToBottom, Up = BottomToTop, RotatedLeft = BottomToTop,
        DownUp = BottomToTop, BottomTop = BottomToTop, fuVerticalUpsideDown = BottomToTop,
        /// Names that the callers use for the rotations by an angle.
        Rotated90 = RotatedByAngle90, Reversal90 = RotatedByAngle90, Horizontal_270 = RotatedByAngle270,
    }

    #endregion
}
