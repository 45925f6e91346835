// Stand-in for yFiles' yWorks.Layout.Hierarchic.RoutingStyle (not served by NuGet).
namespace yWorks.Layout.Hierarchic
{
    public class RoutingStyle
    {
        public RoutingStyle()
        {
        }

        public RoutingStyle(EdgeRoutingStyle defaultEdgeRoutingStyle)
        {
            DefaultEdgeRoutingStyle = defaultEdgeRoutingStyle;
        }

        public EdgeRoutingStyle DefaultEdgeRoutingStyle { get; set; } = EdgeRoutingStyle.Polyline;
    }
}
