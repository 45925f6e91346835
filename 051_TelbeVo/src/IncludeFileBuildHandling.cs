namespace TelbeVo
{
    /// <summary>
    /// Names of the bundles into which the web client's script and style files are merged for a
    /// release build (folders js/ and css/ of the web application). Outside debug mode the pages
    /// link the bundles, then the scripts kept out of the merge; in debug mode they link every
    /// registered file instead.
    /// </summary>
    public static class IncludeFileBuildHandling
    {
        /// <summary>The merged scripts of every page.</summary>
        public const string MERGED_JS = "merged.js";

        /// <summary>The merged style sheets of every page.</summary>
        public const string MERGED_CSS = "merged.css";

        /// <summary>The merged scripts of the Expand designers' pages, linked after MERGED_JS.</summary>
        public const string EXPAND_JS = "expand.js";

        /// <summary>Scripts that are not merged and are linked one by one after the bundles; none.</summary>
        public static readonly string[] MERGED_JS_EXCLUDED = new string[0];
    }
}
