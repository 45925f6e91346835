// Stand-in for yFiles' yWorks.Geometry.IRectangle (not served by NuGet).
namespace yWorks.Geometry
{
    public interface IRectangle
    {
        double X { get; }

        double Y { get; }

        double Width { get; }

        double Height { get; }
    }
}
