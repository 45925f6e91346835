// Stand-in for yFiles' yWorks.Layout.Tabular.TabularLayout (not served by NuGet): puts the nodes row by row into the cells of the graph's partition grid.
using System;
using System.Linq;
using yWorks.Layout.Grid;

namespace yWorks.Layout.Tabular
{
    public class TabularLayout : ILayoutAlgorithm
    {
        /// <summary>
        /// LayoutPolicy is never read in this stub: nodes fill cells row by row in node order,
        /// whereas yFiles' TabularLayout uses it to choose how nodes map to cells, FromSketch by
        /// their current positions.
        /// </summary>
        public LayoutPolicy LayoutPolicy { get; set; } = LayoutPolicy.AutoSize;

        public double MinimumNodeDistance { get; set; }

        public void ApplyLayout(LayoutGraph graph)
        {
            var nodes = graph.Nodes.ToList();
            if (nodes.Count == 0)
            {
                return;
            }
            var grid = graph.GetDataProvider(PartitionGrid.PartitionGridDpKey)?.Get(graph) as PartitionGrid;
            if (grid == null || !grid.Rows.Any() || !grid.Columns.Any())
            {
                int cols = (int)Math.Ceiling(Math.Sqrt(nodes.Count));
                grid = new PartitionGrid((nodes.Count + cols - 1) / cols, cols);
            }
            var rows = grid.Rows.ToList();
            var columns = grid.Columns.ToList();
            int capacity = rows.Count * columns.Count;
            var cellOf = nodes.Take(capacity).Select((n, i) => (Node: n, Row: i / columns.Count, Column: i % columns.Count)).ToList();
            foreach (var c in columns)
            {
                double w = cellOf.Where(x => x.Column == c.Index).Select(x => graph.GetWidth(x.Node)).DefaultIfEmpty(0).Max();
                c.ComputedWidth = Math.Max(c.MinimumWidth, w + c.LeftInset + c.RightInset + MinimumNodeDistance);
            }
            foreach (var r in rows)
            {
                double h = cellOf.Where(x => x.Row == r.Index).Select(x => graph.GetHeight(x.Node)).DefaultIfEmpty(0).Max();
                r.ComputedHeight = Math.Max(r.MinimumHeight, h + r.TopInset + r.BottomInset + MinimumNodeDistance);
            }
            double pos = 0;
            foreach (var c in columns)
            {
                c.ComputedPosition = pos;
                pos += c.ComputedWidth;
            }
            pos = 0;
            foreach (var r in rows)
            {
                r.ComputedPosition = pos;
                pos += r.ComputedHeight;
            }
            foreach (var x in cellOf)
            {
                var c = columns[x.Column];
                var r = rows[x.Row];
                graph.SetLocation(x.Node, c.ComputedPosition + c.LeftInset, r.ComputedPosition + r.TopInset);
            }
            LayoutEngine.StraightEdges(graph);
        }
    }
}
