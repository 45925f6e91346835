// Stand-in for yFiles' yWorks.Geometry.IPoint (not served by NuGet).
namespace yWorks.Geometry
{
    public interface IPoint
    {
        double X { get; }

        double Y { get; }
    }
}
