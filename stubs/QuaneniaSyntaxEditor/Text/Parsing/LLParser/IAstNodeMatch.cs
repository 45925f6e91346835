// Stand-in for the Quanenia framework's IAstNodeMatch and IAstNodeBuilder (not served by NuGet): the
// nodes an LL parser matched so far, each with the label of the grammar term that matched it.
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.LLParser
{
    public interface IAstNodeMatch
    {
        string Label { get; }

        IAstNode Node { get; }
    }

    public interface IAstNodeBuilder
    {
        IAstNode RootNode { get; set; }

        IList<IAstNodeMatch> Matches { get; }
    }
}
