// Stand-in for yFiles' yWorks.Layout.Grouping.IGroupBoundsCalculator (not served by NuGet).
using yWorks.Algorithms;
using yWorks.Algorithms.Geometry;

namespace yWorks.Layout.Grouping
{
    public interface IGroupBoundsCalculator
    {
        Rectangle2D CalculateBounds(LayoutGraph graph, Node groupNode, NodeList children);
    }
}
