// Stand-in for yFiles' yWorks.Layout.Labeling.OptimizationStrategy (not served by NuGet).
namespace yWorks.Layout.Labeling
{
    public enum OptimizationStrategy
    {
        Balanced = 0,
        NodeOverlap = 1,
        LabelOverlap = 2,
        EdgeOverlap = 3
    }
}
