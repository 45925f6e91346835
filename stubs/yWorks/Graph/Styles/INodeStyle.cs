// Stand-in for yFiles' yWorks.Graph.Styles.INodeStyle and IEdgeStyle (not served by NuGet): markers only, nothing is drawn here.
namespace yWorks.Graph.Styles
{
    public interface INodeStyle
    {
    }

    public interface IEdgeStyle
    {
    }
}
