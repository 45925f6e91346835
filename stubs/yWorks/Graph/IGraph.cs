// Stand-in for yFiles' yWorks.Graph.IGraph (not served by NuGet): only the members this product calls.
using System.Collections.Generic;
using yWorks.Geometry;
using yWorks.Graph.Styles;

namespace yWorks.Graph
{
    public interface IGraph
    {
        IReadOnlyCollection<INode> Nodes { get; }

        IReadOnlyCollection<IEdge> Edges { get; }

        INode CreateNode(RectD layout, INodeStyle style, object tag);

        IEdge CreateEdge(INode source, INode target, IEdgeStyle style, object tag);

        void SetNodeLayout(INode node, RectD layout);

        void ClearBends(IEdge edge);

        void AddBend(IEdge edge, PointD location);

        void SetPortLocation(IPort port, PointD location);
    }
}
