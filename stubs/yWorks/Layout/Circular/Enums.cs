// Stand-in for yFiles' small enums of yWorks.Layout.Circular (not served by NuGet).
namespace yWorks.Layout.Circular
{
    public enum LayoutStyle
    {
        BccCompact = 0,
        BccIsolated = 1,
        CustomGroups = 2,
        SingleCycle = 3,
        Compact = 4
    }

    public enum PartitionStyle
    {
        Cycle = 0,
        Disk = 1,
        Organic = 2
    }
}
