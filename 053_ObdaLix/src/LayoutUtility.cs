/*
 * Computes the component-wise largest node size in a layout graph.
 */
using System.Linq;
using yWorks.Algorithms.Geometry;
using yWorks.Geometry;
using yWorks.Layout;

namespace ObdaLix
{
  internal static class LayoutUtility
  {
    private static SizeD GetMaxSize(YDimension aNodeSize, SizeD anAccumulatedSize) =>
        new SizeD(System.Math.Max(anAccumulatedSize.Width, aNodeSize.Width),
                  System.Math.Max(anAccumulatedSize.Height, aNodeSize.Height));

    /// <summary>
    /// Width and height may come from different nodes: 10x40 and 30x20 give 30x40; an empty graph
    /// gives 0x0.
    /// </summary>
    internal static SizeD GetMaxNodeSize(LayoutGraph graph)
    {
      return graph.Nodes.Aggregate(new SizeD(0, 0), 
        (sz, node) => GetMaxSize(graph.GetSize(node), sz));
    }
  }
}
