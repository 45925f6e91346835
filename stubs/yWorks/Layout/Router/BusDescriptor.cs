// Stand-in for yFiles' yWorks.Layout.Router.BusDescriptor (not served by NuGet).
namespace yWorks.Layout.Router
{
    public class BusDescriptor
    {
        public BusDescriptor(object busId, object sourceGroupId = null, object targetGroupId = null)
        {
            BusId = busId;
            SourceGroupId = sourceGroupId;
            TargetGroupId = targetGroupId;
        }

        public object BusId { get; }

        public object SourceGroupId { get; }

        public object TargetGroupId { get; }

        public bool Fixed { get; set; }
    }
}
