// Stand-in for yFiles' yWorks.Layout.ILayoutStage (not served by NuGet).
namespace yWorks.Layout
{
    public interface ILayoutStage : ILayoutAlgorithm
    {
        ILayoutAlgorithm CoreLayout { get; set; }
    }
}
