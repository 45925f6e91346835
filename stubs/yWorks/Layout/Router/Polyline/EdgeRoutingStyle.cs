// Stand-in for yFiles' yWorks.Layout.Router.Polyline.EdgeRoutingStyle (not served by NuGet).
namespace yWorks.Layout.Router.Polyline
{
    public enum EdgeRoutingStyle
    {
        Orthogonal = 0,
        Octilinear = 1,
        Polyline = 2
    }
}
