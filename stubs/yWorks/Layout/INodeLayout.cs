// Stand-in for yFiles' yWorks.Layout.INodeLayout (not served by NuGet).
namespace yWorks.Layout
{
    public interface INodeLayout
    {
        double X { get; }

        double Y { get; }

        double Width { get; }

        double Height { get; }

        void SetLocation(double x, double y);

        void SetSize(double width, double height);

        void SetCenter(double x, double y);
    }
}
