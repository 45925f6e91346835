namespace QuanoLix
{
    /// <summary>
    /// Language identifiers (LCIDs) with a special meaning for the platform.
    /// </summary>
    public static class AlfaLangIds
    {
        /// <summary>
        /// Culture id meaning "multi-language": the value holds every translation rather than one
        /// culture's text. It is the -1 that AlfaModelSource.IsDataMultiTranslated and
        /// AlfaMultiCultureManager.AllCultures use for the same purpose.
        /// </summary>
        public const int MULTILANG_LANGID = -1;
    }
}
