namespace QuanoLix
{
    /// <summary>
    /// DiagramObject kontrol enum'udur.
    /// </summary>
    public enum AlfaDiagramObjectCheck : byte
    {
        /// <summary>
        /// Clipboard tarafından kullanılabiliyor sorgusu içindir.
        /// </summary>
        ForCopyToClipboard = 0,
        /// <summary>
        /// ForCopyToClipboard = 0 is the default value.
        /// </summary>
        ForSelect = 1,
        ForUse = 2,
        None = 3,
        ForEdit = 5,
    }
}
