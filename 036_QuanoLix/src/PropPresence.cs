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
        MANDATORY = Mandatory,
        /// Names that the callers use for the existing presences.
        Invisible = NotPresent, Hide = NotPresent, Normal = Always,
        /// No meaning readable from the callers: these names map to the neutral Always.
        ReadOnly = Always,
    }

    #endregion
}
