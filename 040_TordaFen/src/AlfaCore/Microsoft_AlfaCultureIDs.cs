namespace AlfaCore
{
    /// <summary>
    /// The Microsoft culture ids (LCID) that the build handler compares vocabularies and
    /// meta-model cultures with.
    /// </summary>
    public static class Microsoft_AlfaCultureIDs
    {
        /// <summary>The invariant (language-neutral) culture: the originals vocabularies.</summary>
        public const int Neutral = 127;

        /// <summary>English (United States).</summary>
        public const int En_US = AlfaMMCulture.LCID_EN_US;
    }
}
