// Stand-in for yFiles' yWorks.Layout.LayoutStageBase (not served by NuGet): runs the core layout, then the stage's own work.
namespace yWorks.Layout
{
    public abstract class LayoutStageBase : ILayoutStage
    {
        protected LayoutStageBase()
        {
        }

        protected LayoutStageBase(ILayoutAlgorithm coreLayout)
        {
            CoreLayout = coreLayout;
        }

        public ILayoutAlgorithm CoreLayout { get; set; }

        public abstract void ApplyLayout(LayoutGraph graph);

        protected void ApplyLayoutCore(LayoutGraph graph)
        {
            CoreLayout?.ApplyLayout(graph);
        }
    }
}
