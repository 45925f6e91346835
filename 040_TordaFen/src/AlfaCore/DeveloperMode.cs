namespace AlfaCore
{
    /// <summary>
    /// Режим разрабоки, используеться для разделения функций.
    /// </summary>
    public enum DeveloperMode
    {
        /// <summary>
        /// Developer is the first member and so has the value 0, which is the default for this
        /// enum.
        /// </summary>
        Developer,
        Expand
    };
}
