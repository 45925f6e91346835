// Stand-in for yFiles' yWorks.Layout.Transformer.GraphTransformer (not served by NuGet): only SetMaximalBounds, which scales the node positions and bends into the given box.
using System;

namespace yWorks.Layout.Transformer
{
    public static class GraphTransformer
    {
        /// <summary>Scales the node positions and bends (not the node sizes) so the drawing's box becomes width x height at (x, y).</summary>
        public static void SetMaximalBounds(LayoutGraph graph, double x, double y, double width, double height)
        {
            if (graph.NodeCount == 0)
            {
                return;
            }
            double maxW = 0, maxH = 0;
            foreach (var n in graph.Nodes)
            {
                maxW = Math.Max(maxW, graph.GetWidth(n));
                maxH = Math.Max(maxH, graph.GetHeight(n));
            }
            // the node sizes do not scale, so the factor is corrected a few times until the box fits
            for (int i = 0; i < 5; i++)
            {
                var box = graph.GetBoundingBox(graph.GetNodeCursor(), graph.GetEdgeCursor());
                double spanW = box.Width - maxW, spanH = box.Height - maxH;
                double fx = spanW > 1e-9 ? Math.Max(0, width - maxW) / spanW : 1;
                double fy = spanH > 1e-9 ? Math.Max(0, height - maxH) / spanH : 1;
                double ox = box.X, oy = box.Y;
                LayoutEngine.Transform(graph, p => new Algorithms.Geometry.YPoint(x + maxW / 2 + (p.X - ox - maxW / 2) * fx, y + maxH / 2 + (p.Y - oy - maxH / 2) * fy), false);
                var now = graph.GetBoundingBox(graph.GetNodeCursor(), graph.GetEdgeCursor());
                if (Math.Abs(now.Width - width) < 0.5 && Math.Abs(now.Height - height) < 0.5)
                {
                    break;
                }
            }
            var final = graph.GetBoundingBox(graph.GetNodeCursor(), graph.GetEdgeCursor());
            graph.MoveSubgraph(graph.GetNodeCursor(), x - final.X, y - final.Y);
        }
    }
}
