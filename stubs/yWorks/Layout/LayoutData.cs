// Stand-in for yFiles' yWorks.Layout.LayoutData (not served by NuGet).
using yWorks.Algorithms;

namespace yWorks.Layout
{
    public abstract class LayoutData
    {
        public AbortHandler AbortHandler { get; set; } = new AbortHandler();
    }
}
