// Stand-in for yFiles' yWorks.Layout.Hierarchic.ILayerSequencer (not served by NuGet).
namespace yWorks.Layout.Hierarchic
{
    public interface ILayerSequencer
    {
    }
}
