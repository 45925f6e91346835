// Stand-in for General SQL Parser's ETokenType (gudusoft, not served by NuGet): only the members
// this product calls, and the kinds the tokenizer hands out.
namespace gudusoft.gsqlparser
{
    /// <summary>
    /// The kind of a source token. A word is ttkeyword when tokenized and becomes ttidentifier
    /// once parsing finds it used as a name.
    /// </summary>
    public enum ETokenType
    {
        ttunknown,
        ttwhitespace,
        ttreturn,
        ttsimplecomment,
        ttbracketedcomment,
        ttkeyword,
        ttidentifier,
        ttnumber,
        ttsqstring,
        /// <summary>A T-SQL variable such as @name.</summary>
        ttsqlvar,
        /// <summary>An Oracle bind variable such as :name.</summary>
        ttbindvar,
        ttatsign,
        ttcolon,
        ttquestionMark,
        ttsymbol,
        /// <summary>The same kind as ttsqlvar.</summary>
        ttsqlvariable = ttsqlvar,
    }
}
