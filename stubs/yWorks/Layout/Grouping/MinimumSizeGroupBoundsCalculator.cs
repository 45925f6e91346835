// Stand-in for yFiles' yWorks.Layout.Grouping.MinimumSizeGroupBoundsCalculator (not served by NuGet): the children's box plus the group's insets.
using System;
using yWorks.Algorithms;
using yWorks.Algorithms.Geometry;

namespace yWorks.Layout.Grouping
{
    public class MinimumSizeGroupBoundsCalculator : IGroupBoundsCalculator
    {
        /// <summary>
        /// Children's box plus insets only; unlike yFiles, this stub applies no minimum group size.
        /// </summary>
        public Rectangle2D CalculateBounds(LayoutGraph graph, Node groupNode, NodeList children)
        {
            var insets = graph.GetDataProvider(GroupingKeys.GroupNodeInsetsDpKey)?.Get(groupNode) as Insets ?? new Insets(0, 0, 0, 0);
            if (children == null || children.Count == 0)
            {
                var r = graph.GetRectangle(groupNode);
                return new Rectangle2D(r.X, r.Y, r.Width, r.Height);
            }
            var box = graph.GetBoundingBox(children.Nodes(), null);
            return new Rectangle2D(box.X - insets.Left, box.Y - insets.Top,
                Math.Max(0, box.Width + insets.Left + insets.Right), Math.Max(0, box.Height + insets.Top + insets.Bottom));
        }
    }
}
