using System;
using System.Linq;
using yWorks.Algorithms.Geometry;
using yWorks.Geometry;
using yWorks.Layout;

namespace ObdaLix
{
  /// <summary>
  /// Layouter algorithm which puts the group's children nodes to lay inside a single circle
  /// </summary>
  class SingleCircleCondensedLayout : MultiStageLayout
  {
    private const double MinimalRadius = 10;

    /// <summary>
    /// The fill area 
    /// </summary>
    internal YRectangle Area { get; set; }

    /// <summary>
    /// The left margin of group's ``children region``
    /// </summary>
    internal double LeftMargin { get; set; }

    /// <summary>
    /// The top margin of group's ``children region``
    /// </summary>
    internal double TopMargin { get; set; } = 10;

    /// <summary>
    /// The minimal distance of nodes from the center of a circle
    /// </summary>
    internal double MinDistance { get; set; } = 2;

    internal SingleCircleCondensedLayout()
    {
      // Disabling component layout keeps all nodes on the single circle instead of laying out each
      // component apart.
      ComponentLayoutEnabled = false;
    }

    /// <summary>
    /// Performs the actual layout on the specified <see cref="LayoutGraph"/>
    /// </summary>   
    /// <param name="graph">On which the layout will be performed</param>
    public override void ApplyLayoutCore(LayoutGraph graph)
    {
      // Area must be set whenever there are nodes.
      if (graph.NodeCount == 0) { return; }

      var maxSize = graph.Nodes
          .Aggregate(new SizeD(0, 0), (sz, node) => GetMaxSize(graph.GetSize(node), sz));

      // The radius is half the smaller free extent after margins (TopMargin counted twice),
      // MinDistance on both sides and the largest node. Example: area 200×150, margins 10/0,
      // MinDistance 2, node 20×20 gives min(106, 176)/2 = 53.
      double r = (Math.Min(
                    Area.Height - TopMargin - TopMargin - 2 * MinDistance - maxSize.Height,
                    Area.Width - LeftMargin - 2 * MinDistance - maxSize.Width
                  )) / 2;

      // The floor of 10 keeps the nodes apart in tiny areas, even if the circle then exceeds Area.
      r = Math.Max(r, MinimalRadius);

      var location = Area.Location;
      var cx = r + location.X + maxSize.Width / 2;
      var cy = r + location.Y + maxSize.Height / 2;
      // Nodes are spaced by equal angles in graph order, starting at angle 0, right of the centre.
      var step = 2 * System.Math.PI / graph.NodeCount;
      double angle = 0;

      foreach (var node in graph.Nodes)
      {
        var x = cx + r * System.Math.Cos(angle);
        var y = cy + r * System.Math.Sin(angle);
        angle += step;
        graph.SetCenter(node, x, y);
        // A relative point (0,0) is the node's centre.
        YPoint center = new YPoint(0, 0);
        foreach (var inEdge in node.InEdges)
        {
          graph.SetTargetPointRel(inEdge, center);
        }

        foreach (var outEdge in node.OutEdges)
        {
          graph.SetSourcePointRel(outEdge, center);
        }
      }
    }

    internal static SizeD GetMaxSize(YDimension aNodeSize, SizeD anAccumulatedSize) =>
        new SizeD(Math.Max(anAccumulatedSize.Width, aNodeSize.Width),
                  Math.Max(anAccumulatedSize.Height, aNodeSize.Height));
  }
}
