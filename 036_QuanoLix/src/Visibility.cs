namespace QuanoLix
{
    #region Visibility

    /// <summary>
    /// Byte-backed; zero means Visible, so default values show.
    /// </summary>
    public enum Visibility : byte
    {
        Visible = 0,
        Hidden = 1,
        Public = 2,
        Undefined = 3,
        Standard = 4,
        Private = 5,
        All = 6,
        Advanced = 7,
        Global = 8,
        USERS = 9,
        NotTranslatable = 10,
        Auto = 11,
    }

    #endregion
}
