// Stand-in for yFiles' yWorks.Layout.ComponentLayout (not served by NuGet): lays out each connected component with the core layout and puts them side by side in rows.
using System;
using System.Linq;
using yWorks.Algorithms;
using yWorks.Algorithms.Geometry;

namespace yWorks.Layout
{
    public class ComponentLayout : LayoutStageBase
    {
        public ComponentLayout()
        {
        }

        public ComponentLayout(ILayoutAlgorithm coreLayout) : base(coreLayout)
        {
        }

        public bool ComponentArrangement { get; set; } = true;

        public double ComponentSpacing { get; set; } = 10;

        public double GridSpacing { get; set; }

        public ComponentArrangementStyles Style { get; set; } = ComponentArrangementStyles.Rows;

        public YDimension PreferredSize { get; set; }

        public override void ApplyLayout(LayoutGraph graph)
        {
            ApplyLayoutCore(graph);
            if (ComponentArrangement)
            {
                Arrange(graph);
            }
        }

        /// <summary>Puts the components in rows, left to right, wrapping at the preferred width.</summary>
        internal void Arrange(LayoutGraph graph)
        {
            var components = LayoutEngine.Components(graph);
            if (components.Count < 2)
            {
                return;
            }
            var boxes = components.Select(c => graph.GetBoundingBox(new NodeCursor(c), new EdgeCursor(c.SelectMany(n => n.OutEdges).ToList()))).ToList();
            double total = boxes.Sum(b => (b.Width + ComponentSpacing) * (b.Height + ComponentSpacing));
            double rowWidth = PreferredSize != null && PreferredSize.Width > 0 ? PreferredSize.Width : Math.Sqrt(total) * 1.2;
            // Only the exact SingleRow and SingleColumn values change the arrangement. Every other
            // style, including the packed ones and any value with a modifier flag, is laid out as
            // wrapping rows, unlike yFiles, which packs components according to the style.
            if (Style == ComponentArrangementStyles.SingleRow)
            {
                rowWidth = double.MaxValue;
            }
            else if (Style == ComponentArrangementStyles.SingleColumn)
            {
                rowWidth = 0;
            }
            double x = 0, y = 0, rowHeight = 0;
            for (int i = 0; i < components.Count; i++)
            {
                var b = boxes[i];
                if (x > 0 && x + b.Width > rowWidth)
                {
                    x = 0;
                    y += rowHeight + ComponentSpacing;
                    rowHeight = 0;
                }
                double px = GridSpacing > 0 ? Math.Ceiling(x / GridSpacing) * GridSpacing : x;
                double py = GridSpacing > 0 ? Math.Ceiling(y / GridSpacing) * GridSpacing : y;
                graph.MoveSubgraph(new NodeCursor(components[i]), px - b.X, py - b.Y);
                x = px + b.Width + ComponentSpacing;
                rowHeight = Math.Max(rowHeight, b.Height);
            }
        }
    }
}
