// Stand-in for yFiles' yWorks.Graph.IBend (not served by NuGet).
using yWorks.Geometry;

namespace yWorks.Graph
{
    public interface IBend
    {
        IPoint Location { get; }
    }
}
