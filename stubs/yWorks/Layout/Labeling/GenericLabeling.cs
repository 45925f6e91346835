// Stand-in for yFiles' yWorks.Layout.Labeling.GenericLabeling (not served by NuGet): picks for each node label the model position that overlaps the fewest nodes and already placed labels.
using System;
using System.Collections.Generic;
using System.Linq;
using yWorks.Algorithms.Geometry;

namespace yWorks.Layout.Labeling
{
    public class GenericLabeling : ILayoutAlgorithm
    {
        public bool PlaceEdgeLabels { get; set; } = true;

        public bool PlaceNodeLabels { get; set; } = true;

        public bool RemoveNodeOverlaps { get; set; }

        public bool ReduceLabelOverlaps { get; set; } = true;

        public bool ReduceAmbiguity { get; set; }

        /// <summary>The stand-in always places the same way for the same input.</summary>
        public bool Deterministic { get; set; } = true;

        public OptimizationStrategy OptimizationStrategy { get; set; } = OptimizationStrategy.Balanced;

        /// <summary>
        /// Edge labels are never placed, whatever PlaceEdgeLabels says, and RemoveNodeOverlaps and
        /// ReduceAmbiguity are not read, unlike yFiles, which places edge labels when
        /// PlaceEdgeLabels is true.
        /// </summary>
        public void ApplyLayout(LayoutGraph graph)
        {
            if (!PlaceNodeLabels)
            {
                return;
            }
            var nodeBoxes = graph.Nodes.Select(n => (Node: n, Box: graph.GetRectangle(n))).ToList();
            var placed = new List<YRectangle>();
            double nodeWeight = OptimizationStrategy == OptimizationStrategy.LabelOverlap ? 0.5 : 1.0;
            double labelWeight = ReduceLabelOverlaps ? (OptimizationStrategy == OptimizationStrategy.NodeOverlap ? 0.5 : 1.0) : 0.0;
            foreach (var node in graph.Nodes)
            {
                foreach (var label in graph.GetLabelLayout(node))
                {
                    if (label.LabelModel == null)
                    {
                        continue;
                    }
                    object best = label.ModelParameter;
                    double bestCost = double.MaxValue;
                    foreach (var candidate in label.LabelModel.GetCandidateParameters())
                    {
                        label.ModelParameter = candidate;
                        var box = label.BoundingBox;
                        double cost = nodeWeight * nodeBoxes.Where(nb => nb.Node != node).Sum(nb => Overlap(box, nb.Box))
                            + labelWeight * placed.Sum(p => Overlap(box, p));
                        if (cost < bestCost - 1e-9)
                        {
                            bestCost = cost;
                            best = candidate;
                        }
                    }
                    label.ModelParameter = best;
                    placed.Add(label.BoundingBox);
                }
            }
        }

        private static double Overlap(YRectangle a, YRectangle b)
        {
            double w = Math.Min(a.MaxX, b.MaxX) - Math.Max(a.X, b.X);
            double h = Math.Min(a.MaxY, b.MaxY) - Math.Max(a.Y, b.Y);
            return w > 0 && h > 0 ? w * h : 0;
        }
    }
}
