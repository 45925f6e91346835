/*
 * Renders a LayoutGraph as SVG text for inspecting label placement. Each node is drawn as an
 * unfilled black rectangle, each of its labels as a filled orange box, and the viewBox is set to
 * the bounding box of the nodes.
 */
using System;
using System.Text;
using yWorks.Layout;

namespace ObdaLix.LabelLayout
{
    class LayoutSvgator
    {
        const string NODE_BORDER_COLOR = "black";
        const string LABLE_FILL_COLOR = "orange";

        public static string makeGraphSvg(LayoutGraph gr)
        {
            // The culture switcher is disposed at the end of the method, so all the interpolated
            // numbers below are formatted while it is active.
            using var cg = new QuanoLix.TemporaryCultureSwitcher(null);
            var sb = new StringBuilder();
            yWorks.Algorithms.INodeCursor tt = gr.GetNodeCursor();

            // The cursor visits each node once, and Next advances it until Ok turns false.
            while (tt.Ok)
            {
               var nodeExt = tt.Node;
               var layout = gr.GetLayout(nodeExt);

               var rectSvg = $"<rect stroke=\"{NODE_BORDER_COLOR}\" fill=\"none\" stroke-width=\"1\" x=\"{layout.X}\" y=\"{layout.Y}\" width=\"{layout.Width}\" height=\"{layout.Height}\" />";
                sb.AppendLine(rectSvg);


                // Each label layout of the node is drawn, not only the first, using its bounding
                // box.
                foreach (var label in gr.GetLabelLayout(nodeExt))
                {
                    var box = label.BoundingBox;
                    var boxSvg = $"<rect stroke=\"{LABLE_FILL_COLOR}\" fill=\"{LABLE_FILL_COLOR}\" stroke-width=\"1\" x=\"{box.X}\" y=\"{box.Y}\" width=\"{box.Width}\" height=\"{box.Height}\" />";
                    sb.AppendLine(boxSvg);
                }


                tt.Next();
            }

            // This is computed from a fresh node cursor, because the first cursor has already been
            // used up by the loop.
            var bbox = LayoutGraphUtilities.GetBoundingBox(gr, gr.GetNodeCursor());

            var header = $"<svg viewBox=\"{bbox.X} {bbox.Y} {bbox.Width} {bbox.Height}\" xmlns=\"http://www.w3.org/2000/svg\">";

            return String.Join(Environment.NewLine, new[] { header, sb.ToString(), "</svg>" });
        }
    }

}
