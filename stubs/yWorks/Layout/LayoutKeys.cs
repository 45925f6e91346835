// Stand-in for yFiles' yWorks.Layout.LayoutKeys (not served by NuGet): only the keys this product registers.
namespace yWorks.Layout
{
    public static class LayoutKeys
    {
        public static readonly object EdgeIdDpKey = "yWorks.Layout.LayoutKeys.EdgeIdDpKey";

        public static readonly object NodeIdDpKey = "yWorks.Layout.LayoutKeys.NodeIdDpKey";
    }
}
