namespace QuanoLix
{
    #region PropPresence

    /// <summary>
    /// Stored as a byte; keep new values within 0 to 255.
    /// </summary>
    public enum PropPresence : byte
    {
        Always = 0,
        Desirable = 1,
        None = 2,
        Mandatory = 3,
        Obligatory = 4,
        Visible = 5,
        Required = 6,
        Optional = 7,
        NotPresent = 8,
    }

    #endregion
}
