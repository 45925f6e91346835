// Stand-in for yFiles' yWorks.Layout.Hierarchic.EdgeLayoutDescriptor (not served by NuGet).
namespace yWorks.Layout.Hierarchic
{
    public class EdgeLayoutDescriptor
    {
        public double MinimumFirstSegmentLength { get; set; } = 10;

        public double MinimumLastSegmentLength { get; set; } = 15;

        public RoutingStyle RoutingStyle { get; set; } = new RoutingStyle();
    }
}
