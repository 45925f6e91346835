// Stand-in for yFiles' yWorks.Graph.IPort (not served by NuGet).
using yWorks.Geometry;

namespace yWorks.Graph
{
    public interface IPort
    {
        INode Owner { get; }

        PointD GetLocation();
    }
}
