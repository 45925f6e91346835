// Stand-in for yFiles' yWorks.Layout.Hierarchic.GivenLayersLayerer (not served by NuGet): the layers come from the LayerIdDpKey map.
namespace yWorks.Layout.Hierarchic
{
    public class GivenLayersLayerer : ILayerer
    {
        public static readonly object LayerIdDpKey = "yWorks.Layout.Hierarchic.GivenLayersLayerer.LayerIdDpKey";
    }
}
