// Stand-in for yFiles' yWorks.Layout.NodeHalo (not served by NuGet): free space kept around a node.
namespace yWorks.Layout
{
    public class NodeHalo
    {
        public static readonly object NodeHaloDpKey = "yWorks.Layout.NodeHalo.NodeHaloDpKey";

        private NodeHalo(double top, double left, double bottom, double right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public double Top { get; }

        public double Left { get; }

        public double Bottom { get; }

        public double Right { get; }

        public static NodeHalo Create(double value) => new NodeHalo(value, value, value, value);

        public static NodeHalo Create(double top, double left, double bottom, double right) => new NodeHalo(top, left, bottom, right);
    }
}
