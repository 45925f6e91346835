// Stand-in for the node layout held by yFiles' DefaultLayoutGraph (not served by NuGet).
namespace yWorks.Layout
{
    internal sealed class NodeLayout : INodeLayout
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; } = 30;

        public double Height { get; set; } = 30;

        public void SetLocation(double x, double y)
        {
            X = x;
            Y = y;
        }

        public void SetSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public void SetCenter(double x, double y)
        {
            X = x - Width / 2;
            Y = y - Height / 2;
        }
    }
}
