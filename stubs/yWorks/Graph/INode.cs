// Stand-in for yFiles' yWorks.Graph.INode (not served by NuGet).
using yWorks.Geometry;

namespace yWorks.Graph
{
    public interface INode
    {
        IRectangle Layout { get; }

        object Tag { get; set; }
    }
}
