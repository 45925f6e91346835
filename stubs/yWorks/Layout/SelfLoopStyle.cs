// Stand-in for yFiles' yWorks.Layout.SelfLoopStyle (not served by NuGet).
namespace yWorks.Layout
{
    public enum SelfLoopStyle
    {
        Orthogonal = 0,
        Rounded = 1
    }
}
