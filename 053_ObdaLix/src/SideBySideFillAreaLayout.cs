using System;
using yWorks.Algorithms.Geometry;
using yWorks.Layout;
using yWorks.Utils.Annotations;

namespace ObdaLix
{
  /// <summary>
  /// This layouter takes the nodes and puts it side by side in the given fill area where none of the nodes overlap.
  /// </summary>
  class SideBySideFillAreaLayout : ILayoutAlgorithm
  {
    /// <summary>
    /// The space between the nodes
    /// </summary>
    internal double Spacing { get; set; } = 10;    

    /// <summary>
    /// The fill area 
    /// </summary>
    internal YRectangle Area { get; set; }

    /// <summary>
    /// Performs the actual layout on specified graph of YLayout graph
    /// </summary>
    /// <param name="graph">A <see cref="LayoutGraph"/> on which the layout will be performed</param>
    public void ApplyLayout([NotNull] LayoutGraph graph)
    {
      // Nothing moves without a positive area or without nodes. Positions are relative to (0,0);
      // only Area's width and height are used.
      if (Area == null || Area.Width <= 0 || Area.Height <= 0 || graph.Empty)
      {
        return;
      }
      double x = 0, y = 0, lineHeight = 0, lineStart = 0;
      foreach (var node in graph.Nodes)
      {
        var dim = graph.GetSize(node);
        // Each node is placed at the running x, which then advances by the node's width plus Spacing.
        double maxx = x + dim.Width + Spacing;
        if (maxx > Area.Width) // new line
        {
          double maxy = y + lineHeight + Spacing;
          lineHeight = 0;
          if (maxy > Area.Height) // next column
          {
            // When the height is used up, placement restarts near the top-left, shifted by Spacing
            // in both directions.
            lineStart = lineStart + Spacing;
            x = lineStart;
            y = lineStart;
          }
          else // next line
          {
            x = lineStart;
            y = maxy;
          }
        }
        graph.SetLocation(node, x, y);
        x = x + dim.Width + Spacing;
        lineHeight = Math.Max(lineHeight, dim.Height);

        // Edge ends are set after the move so that they land on the node's new centre.
        var center = graph.GetCenter(node);
        foreach (var inEdge in node.InEdges)
        {
          graph.SetTargetPointAbs(inEdge, center);
        }
        foreach (var outEdge in node.OutEdges)
        {
          graph.SetSourcePointAbs(outEdge, center);
        }
      }
    }
  }
}
