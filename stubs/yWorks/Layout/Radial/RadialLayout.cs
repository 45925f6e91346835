// Stand-in for yFiles' yWorks.Layout.Radial.RadialLayout (not served by NuGet): breadth-first rings around the node of highest degree.
using System;
using System.Collections.Generic;
using System.Linq;
using yWorks.Algorithms;

namespace yWorks.Layout.Radial
{
    public class RadialLayout : MultiStageLayout
    {
        public double MinimumNodeToNodeDistance { get; set; } = 30;

        public double MinimumLayerDistance { get; set; } = 100;

        public EdgeBundling EdgeBundling { get; } = new EdgeBundling();

        public override void ApplyLayoutCore(LayoutGraph graph)
        {
            foreach (var component in LayoutEngine.Components(graph))
            {
                // The center of each component is its node of highest degree, the first one on
                // ties; this stub has no CenterNodesPolicy, which yFiles' RadialLayout offers.
                var root = component.OrderByDescending(n => n.Degree).First();
                var depth = new Dictionary<Node, int> { [root] = 0 };
                var queue = new Queue<Node>();
                queue.Enqueue(root);
                while (queue.Count > 0)
                {
                    var n = queue.Dequeue();
                    foreach (var m in n.Neighbors.Where(m => !depth.ContainsKey(m)))
                    {
                        depth[m] = depth[n] + 1;
                        queue.Enqueue(m);
                    }
                }
                double radius = 0;
                foreach (var ring in depth.GroupBy(kv => kv.Value).OrderBy(g => g.Key))
                {
                    var nodes = ring.Select(kv => kv.Key).ToList();
                    if (ring.Key > 0)
                    {
                        radius = Math.Max(radius + MinimumLayerDistance, LayoutEngine.CircleRadius(graph, nodes, MinimumNodeToNodeDistance, 0));
                    }
                    LayoutEngine.Circle(graph, nodes, 0, 0, radius, 0);
                }
            }
            new ComponentLayout().Arrange(graph);
            EdgeBundlingStage.Bundle(graph, EdgeBundling);
        }
    }
}
