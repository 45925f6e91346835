// Stand-in for yFiles' yWorks.Layout.Tree.TreeLayout (not served by NuGet): a layered top-down placement by MSAGL.
namespace yWorks.Layout.Tree
{
    public class TreeLayout : MultiStageLayout
    {
        public double NodeDistance { get; set; } = 20;

        public double LayerDistance { get; set; } = 40;

        public override void ApplyLayoutCore(LayoutGraph graph)
        {
            LayoutEngine.Layered(graph, NodeDistance, LayerDistance);
        }
    }
}
