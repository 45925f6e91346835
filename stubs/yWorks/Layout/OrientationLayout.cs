// Stand-in for yFiles' yWorks.Layout.OrientationLayout (not served by NuGet): turns and mirrors the core layout's top-to-bottom result.
namespace yWorks.Layout
{
    public class OrientationLayout : LayoutStageBase
    {
        public OrientationLayout()
        {
        }

        public OrientationLayout(ILayoutAlgorithm coreLayout) : base(coreLayout)
        {
        }

        public LayoutOrientation Orientation { get; set; } = LayoutOrientation.TopToBottom;

        public MirrorModes MirrorMode { get; set; } = MirrorModes.None;

        public override void ApplyLayout(LayoutGraph graph)
        {
            ApplyLayoutCore(graph);
            LayoutEngine.Orient(graph, Orientation, MirrorMode);
        }
    }
}
