// Stand-in for the Quanenia framework's IAstNode (not served by NuGet): a node of a syntax tree over
// offsets of the parsed text.
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing
{
    public interface IAstNode
    {
        int Id { get; }

        string Value { get; set; }

        int? StartOffset { get; set; }

        int? EndOffset { get; set; }

        int? Length { get; }

        IAstNode Parent { get; set; }

        IEnumerable<IAstNode> Children { get; }

        bool HasChildren { get; }

        bool Contains(int offset);

        IAstNode FindDescendantNode(int offset);
    }
}
