// Stand-in for the syntax-editor framework's LLParseDataCodeBlockFinder (not served by NuGet): only the
// members this product calls. A code block finder over the syntax tree of the parse data; a language
// narrows the range it selects for a node by overriding GetSnapshotRange.
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text.Analysis.Implementation
{
    public class LLParseDataCodeBlockFinder
    {
        /// <summary>Returns the range to select for <paramref name="astNode"/>: by default the node's own range.</summary>
        protected virtual TextSnapshotRange GetSnapshotRange(TextSnapshotRange searchSnapshotRange, IAstNode astNode, TextSnapshotRange astNodeSnapshotRange)
        {
            return astNodeSnapshotRange;
        }
    }
}
