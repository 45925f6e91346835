// Stand-in for yFiles' yWorks.Layout.Circular.SingleCycleLayout (not served by NuGet): all nodes on one circle.
using System;
using System.Collections.Generic;
using System.Linq;

namespace yWorks.Layout.Circular
{
    public class SingleCycleLayout : MultiStageLayout
    {
        public bool AutomaticRadius { get; set; } = true;

        public double FixedRadius { get; set; } = 200;

        public double InitialAngle { get; set; }

        public double MinimumNodeDistance { get; set; } = 30;

        public double MinimumRadius { get; set; } = 20;

        public override void ApplyLayoutCore(LayoutGraph graph)
        {
            // with the component stage on, each connected component gets its own circle and the stage puts them side by side
            var groups = ComponentLayoutEnabled ? LayoutEngine.Components(graph) : new List<List<Algorithms.Node>> { graph.Nodes.ToList() };
            foreach (var nodes in groups)
            {
                double radius = AutomaticRadius ? LayoutEngine.CircleRadius(graph, nodes, MinimumNodeDistance, MinimumRadius) : FixedRadius;
                LayoutEngine.Circle(graph, nodes, 0, 0, radius, InitialAngle * Math.PI / 180);
            }
            LayoutEngine.StraightEdges(graph);
        }
    }
}
