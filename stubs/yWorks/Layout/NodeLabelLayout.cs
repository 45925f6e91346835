// Stand-in for the node label layout that yFiles' label factory creates (not served by NuGet): its box follows the model's position around the node.
using yWorks.Algorithms;
using yWorks.Algorithms.Geometry;

namespace yWorks.Layout
{
    internal sealed class NodeLabelLayout : INodeLabelLayout
    {
        private readonly LayoutGraph graph;
        private readonly Node node;
        private readonly double width;
        private readonly double height;

        public NodeLabelLayout(LayoutGraph graph, Node node, YOrientedRectangle box, INodeLabelLayoutModel model)
        {
            this.graph = graph;
            this.node = node;
            // Only the width and height of the given box are kept, so this label is always
            // axis-parallel, unlike yFiles, whose label layouts keep the orientation of the box
            // they were given.
            width = box.Width;
            height = box.Height;
            LabelModel = model;
            ModelParameter = model?.DefaultParameter;
        }

        public INodeLabelLayoutModel LabelModel { get; }

        public object ModelParameter { get; set; }

        public YRectangle BoundingBox
        {
            get
            {
                var nodeBox = graph.GetRectangle(node);
                if (LabelModel == null)
                {
                    return new YRectangle(nodeBox.X + (nodeBox.Width - width) / 2, nodeBox.Y + (nodeBox.Height - height) / 2, width, height);
                }
                return LabelModel.GetLabelBox(nodeBox, width, height, ModelParameter);
            }
        }

        public YOrientedRectangle OrientedBox
        {
            get
            {
                var b = BoundingBox;
                return new YOrientedRectangle(b.X, b.Y + b.Height, b.Width, b.Height);
            }
        }
    }
}
