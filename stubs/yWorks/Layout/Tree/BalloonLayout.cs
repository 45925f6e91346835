// Stand-in for yFiles' yWorks.Layout.Tree.BalloonLayout (not served by NuGet): children around their parent on rings, from the node of highest degree.
using System;
using System.Collections.Generic;
using System.Linq;
using yWorks.Algorithms;

namespace yWorks.Layout.Tree
{
    public class BalloonLayout : MultiStageLayout
    {
        public double CompactnessFactor { get; set; } = 0.5;

        /// <summary>
        /// FromSketchMode is never read in this stub, so children follow breadth-first order;
        /// yFiles' BalloonLayout in that mode keeps the children's order from the sketch.
        /// </summary>
        public bool FromSketchMode { get; set; }

        public double MinimumEdgeLength { get; set; } = 40;

        public double MinimumNodeDistance { get; set; } = 4;

        public int PreferredChildWedge { get; set; } = 340;

        public int PreferredRootWedge { get; set; } = 360;

        public bool AllowOverlaps { get; set; }

        public override void ApplyLayoutCore(LayoutGraph graph)
        {
            foreach (var component in LayoutEngine.Components(graph))
            {
                var root = component.OrderByDescending(n => n.Degree).First();
                var parent = new Dictionary<Node, Node> { [root] = null };
                var children = new Dictionary<Node, List<Node>>();
                var queue = new Queue<Node>();
                queue.Enqueue(root);
                while (queue.Count > 0)
                {
                    var n = queue.Dequeue();
                    children[n] = new List<Node>();
                    foreach (var m in n.Neighbors.Where(m => !parent.ContainsKey(m)))
                    {
                        parent[m] = n;
                        children[n].Add(m);
                        queue.Enqueue(m);
                    }
                }
                graph.SetCenter(root, 0, 0);
                Place(graph, root, children, 0, PreferredRootWedge * Math.PI / 180);
            }
            LayoutEngine.StraightEdges(graph);
        }

        private double Extent(LayoutGraph graph, Node n) => Math.Max(graph.GetWidth(n), graph.GetHeight(n));

        private void Place(LayoutGraph graph, Node node, Dictionary<Node, List<Node>> children, double direction, double wedge)
        {
            var kids = children[node];
            if (kids.Count == 0)
            {
                return;
            }
            double need = kids.Sum(k => Extent(graph, k) + MinimumNodeDistance);
            double radius = Math.Max(MinimumEdgeLength + Extent(graph, node) / 2, need / Math.Max(wedge, 0.1));
            if (!AllowOverlaps)
            {
                radius = Math.Max(radius, need / Math.Max(wedge, 0.1) * (1.5 - CompactnessFactor));
            }
            var c = graph.GetCenter(node);
            double step = wedge / kids.Count;
            double start = direction - wedge / 2 + step / 2;
            double childWedge = Math.Min(step, PreferredChildWedge * Math.PI / 180);
            for (int i = 0; i < kids.Count; i++)
            {
                double a = start + i * step;
                graph.SetCenter(kids[i], c.X + radius * Math.Cos(a), c.Y + radius * Math.Sin(a));
                Place(graph, kids[i], children, a, Math.Max(childWedge, Math.PI / 3));
            }
        }
    }
}
