// Stand-in for yFiles' yWorks.Layout.Hierarchic.DefaultLayerSequencer (not served by NuGet).
namespace yWorks.Layout.Hierarchic
{
    public class DefaultLayerSequencer : ILayerSequencer
    {
        public bool Transposition { get; set; } = true;
    }
}
