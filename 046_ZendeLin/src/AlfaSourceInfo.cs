namespace ZendeLin
{
    /// <summary>
    /// One vocabulary source of the original (untranslated) vocabularies, as the translation
    /// trees of the utilities designers list it: the source's name and how many original
    /// entries it holds.
    /// </summary>
    public class AlfaSourceInfo
    {
        public AlfaSourceInfo(string aSource)
        {
            Source = aSource;
        }

        /// <summary>Name of the source, shown as the vocabulary node under each culture.</summary>
        public string Source { get; }

        /// <summary>Number of entries in the original vocabulary of this source.</summary>
        public int OriginalCount { get; set; }
    }
}
