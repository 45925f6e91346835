namespace QuanoLix
{
    /// <summary>
    /// Starts at 1, so the default value 0 matches no member.
    /// </summary>
    public enum AlfaDiagramDesignRenderType : byte
    {
        /// <summary>
        /// Standart font render modu
        /// </summary>
        Standard = 1,
        /// <summary>
        /// ClearType font render modu
        /// </summary>
        ClearType,
        Sl_100 = 3,
        ToImage = 4,
    }
}
