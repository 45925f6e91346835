// Stand-in for yFiles' yWorks.Layout.Hierarchic.HierarchicLayout (not served by NuGet): the layered placement is done by MSAGL's Sugiyama layout.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using yWorks.Algorithms;

namespace yWorks.Layout.Hierarchic
{
    public class HierarchicLayout : MultiStageLayout
    {
        private static readonly ConditionalWeakTable<LayoutGraph, SequenceConstraintFactory> constraints =
            new ConditionalWeakTable<LayoutGraph, SequenceConstraintFactory>();

        public LayeringStrategy FromScratchLayeringStrategy { get; set; } = LayeringStrategy.HierarchicalOptimal;

        public double EdgeToEdgeDistance { get; set; } = 15;

        public double MinimumLayerDistance { get; set; } = 20;

        public double NodeToNodeDistance { get; set; } = 30;

        public LayoutMode LayoutMode { get; set; } = LayoutMode.FromScratch;

        public ILayerer FromScratchLayerer { get; set; }

        public ILayerSequencer FromScratchSequencer { get; set; } = new DefaultLayerSequencer();

        public EdgeLayoutDescriptor EdgeLayoutDescriptor { get; set; } = new EdgeLayoutDescriptor();

        public bool OrthogonalRouting { get; set; }

        public ISequenceConstraintFactory CreateSequenceConstraintFactory(LayoutGraph graph) =>
            constraints.GetValue(graph, g => new SequenceConstraintFactory());

        /// <summary>
        /// Only FromScratchLayerer (when it is a GivenLayersLayerer), the two distances passed
        /// below, OrthogonalRouting and the routing style are read; EdgeToEdgeDistance,
        /// FromScratchLayeringStrategy, LayoutMode, the sequencer and the segment lengths change
        /// nothing here, unlike yFiles, where each of them affects the result.
        /// </summary>
        public override void ApplyLayoutCore(LayoutGraph graph)
        {
            Dictionary<Node, int> layers = null;
            if (FromScratchLayerer is GivenLayersLayerer && graph.GetDataProvider(GivenLayersLayerer.LayerIdDpKey) is IDataProvider dp)
            {
                layers = graph.Nodes.Where(n => dp.Get(n) != null).ToDictionary(n => n, n => dp.GetInt(n));
            }
            LayoutEngine.Layered(graph, NodeToNodeDistance, MinimumLayerDistance, layers);
            if (constraints.TryGetValue(graph, out var factory))
            {
                PlaceAtEnds(graph, factory);
            }
            var style = EdgeLayoutDescriptor?.RoutingStyle?.DefaultEdgeRoutingStyle ?? EdgeRoutingStyle.Polyline;
            if (OrthogonalRouting || style == EdgeRoutingStyle.Orthogonal)
            {
                LayoutEngine.OrthogonalEdges(graph, true);
            }
        }

        /// <summary>Swaps head nodes to the left end and tail nodes to the right end of their layer.</summary>
        private static void PlaceAtEnds(LayoutGraph graph, SequenceConstraintFactory factory)
        {
            var layers = graph.Nodes.GroupBy(n => System.Math.Round(graph.GetCenterY(n)));
            foreach (var layer in layers)
            {
                var nodes = layer.OrderBy(n => graph.GetCenterX(n)).ToList();
                var xs = nodes.Select(n => graph.GetCenterX(n)).ToList();
                var ordered = nodes.Where(factory.Heads.Contains)
                    .Concat(nodes.Where(n => !factory.Heads.Contains(n) && !factory.Tails.Contains(n)))
                    .Concat(nodes.Where(n => factory.Tails.Contains(n) && !factory.Heads.Contains(n))).ToList();
                for (int i = 0; i < ordered.Count; i++)
                {
                    graph.SetCenter(ordered[i], xs[i], graph.GetCenterY(ordered[i]));
                }
            }
        }
    }
}
