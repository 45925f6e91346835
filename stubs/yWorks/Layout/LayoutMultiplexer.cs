// Stand-in for yFiles' yWorks.Layout.LayoutMultiplexer (not served by NuGet): only the data provider key this product registers.
namespace yWorks.Layout
{
    public static class LayoutMultiplexer
    {
        public static readonly object LayoutDpKey = "yWorks.Layout.LayoutMultiplexer.LayoutDpKey";
    }
}
