// Stand-in for yFiles' yWorks.Layout.INodeLabelLayout (not served by NuGet).
using yWorks.Algorithms.Geometry;

namespace yWorks.Layout
{
    public interface INodeLabelLayout
    {
        YRectangle BoundingBox { get; }

        YOrientedRectangle OrientedBox { get; }

        INodeLabelLayoutModel LabelModel { get; }

        object ModelParameter { get; set; }
    }
}
