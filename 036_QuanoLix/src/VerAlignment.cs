namespace QuanoLix
{
    #region VerAlignment

    /// <summary>
    /// Unknown is 4, not 3; stored values depend on this gap.
    /// </summary>
    public enum VerAlignment : byte
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
        Unknown = 4,
        Med = 5,
        Middle = 6,
        ALIGN_CENTER = 7,
        TOP = Top,
        BOTTOM = Bottom,
        MIDDLE = Middle,
        /// Names that the callers use for the existing alignments.
        taMiddle = Middle, VA_Middle = Middle, VA_Top = Top, VA_Bottom = Bottom,
    }

    #endregion
}
