// Stand-in for yFiles' yWorks.Layout.Orthogonal.OrthogonalLayout (not served by NuGet): MSAGL places the nodes, the stand-in snaps them to a grid and routes the edges orthogonally.
using System;
using System.Linq;

namespace yWorks.Layout.Orthogonal
{
    public class OrthogonalLayout : MultiStageLayout
    {
        public LayoutStyle LayoutStyle { get; set; } = LayoutStyle.Normal;

        public TreeLayoutStyle TreeStyle { get; set; } = TreeLayoutStyle.Default;

        public bool OptimizePerceivedBends { get; set; }

        public bool CrossingReduction { get; set; } = true;

        public bool FaceMaximization { get; set; }

        public bool EdgeLengthReduction { get; set; } = true;

        public bool Randomization { get; set; } = true;

        public double GridSpacing { get; set; } = 20;

        /// <summary>
        /// LayoutStyle, TreeStyle, CrossingReduction, FaceMaximization, EdgeLengthReduction,
        /// OptimizePerceivedBends and Randomization are never read here, unlike yFiles'
        /// OrthogonalLayout.
        /// </summary>
        public override void ApplyLayoutCore(LayoutGraph graph)
        {
            if (graph.NodeCount == 0)
            {
                return;
            }
            double maxExtent = graph.Nodes.Max(n => Math.Max(graph.GetWidth(n), graph.GetHeight(n)));
            LayoutEngine.Energy(graph, maxExtent + 2 * GridSpacing, GridSpacing, true);
            foreach (var n in graph.Nodes)
            {
                var c = graph.GetCenter(n);
                graph.SetCenter(n, Math.Round(c.X / GridSpacing) * GridSpacing, Math.Round(c.Y / GridSpacing) * GridSpacing);
            }
            LayoutEngine.OrthogonalEdges(graph, false);
        }
    }
}
