// Stand-in for yFiles' yWorks.Layout.Router.Polyline.EdgeLayoutDescriptor (not served by NuGet).
namespace yWorks.Layout.Router.Polyline
{
    public class EdgeLayoutDescriptor
    {
        public MonotonicPathRestriction MonotonicPathRestriction { get; set; } = MonotonicPathRestriction.None;

        public EdgeRoutingStyle RoutingStyle { get; set; } = EdgeRoutingStyle.Orthogonal;

        public double MaximumOctilinearSegmentRatio { get; set; } = 0.3;

        public double MinimumFirstSegmentLength { get; set; } = 5;

        public double MinimumLastSegmentLength { get; set; } = 10;

        public double MinimumEdgeToEdgeDistance { get; set; } = 3;
    }
}
