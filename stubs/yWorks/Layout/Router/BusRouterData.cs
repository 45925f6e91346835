// Stand-in for yFiles' yWorks.Layout.Router.BusRouterData (not served by NuGet).
using yWorks.Graph;

namespace yWorks.Layout.Router
{
    public class BusRouterData : LayoutData
    {
        public ItemMapping<IEdge, BusDescriptor> EdgeDescriptors { get; set; }
    }
}
