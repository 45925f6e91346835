// Stand-in for yFiles' yWorks.Layout.ILayoutAlgorithm (not served by NuGet).
namespace yWorks.Layout
{
    public interface ILayoutAlgorithm
    {
        void ApplyLayout(LayoutGraph graph);
    }
}
