// Stand-in for yFiles' yWorks.Layout.ILabelLayoutFactory (not served by NuGet).
using yWorks.Algorithms;
using yWorks.Algorithms.Geometry;

namespace yWorks.Layout
{
    public interface ILabelLayoutFactory
    {
        INodeLabelLayout CreateLabelLayout(Node node, YOrientedRectangle orientedBox, INodeLabelLayoutModel model);

        void AddLabelLayout(Node node, INodeLabelLayout labelLayout);
    }
}
