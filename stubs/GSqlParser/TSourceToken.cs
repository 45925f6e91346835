// Stand-in for General SQL Parser's TSourceToken (gudusoft, not served by NuGet): only the members this product calls.
using System.Collections.Generic;
using gudusoft.gsqlparser.nodes;

namespace gudusoft.gsqlparser
{
    /// <summary>
    /// One token of the SQL text. Its text can be replaced; the statements and expressions that
    /// cover it then print the new text.
    /// </summary>
    public class TSourceToken
    {
        internal TSourceToken(string text, ETokenType type, int offset, int posinlist)
        {
            astext = text;
            tokentype = type;
            this.offset = offset;
            this.posinlist = posinlist;
        }

        /// <summary>
        /// The token's text as it is printed now.
        /// </summary>
        public string astext { get; set; }

        /// <summary>
        /// The token's text as it is printed now.
        /// </summary>
        public string String => astext;

        public ETokenType tokentype { get; internal set; }

        /// <summary>
        /// Where the token starts in the SQL text, counted in characters.
        /// </summary>
        public int offset { get; }

        public int posinlist { get; }

        /// <summary>
        /// The parse tree nodes whose text starts with this token, outermost first.
        /// </summary>
        public List<TParseTreeNode> nodesStartFromThisToken { get; } = new List<TParseTreeNode>();

        /// <summary>
        /// The length of the token in the original text.
        /// </summary>
        internal int Length { get; set; }

        public override string ToString()
        {
            return astext;
        }
    }
}
