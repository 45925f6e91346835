// Stand-in for yFiles' small enums of yWorks.Layout.Hierarchic (not served by NuGet).
namespace yWorks.Layout.Hierarchic
{
    public enum LayeringStrategy
    {
        Unknown = 0,
        HierarchicalTopmost = 1,
        HierarchicalOptimal = 2,
        HierarchicalTightTree = 3,
        HierarchicalDownshift = 4,
        Bfs = 5,
        FromSketch = 6,
        UserDefined = 7
    }

    public enum EdgeRoutingStyle
    {
        Polyline = 0,
        Orthogonal = 1,
        Octilinear = 2,
        Curved = 3
    }

    public enum LayoutMode
    {
        FromScratch = 0,
        Incremental = 1
    }
}
