// Stand-in for yFiles' yWorks.Layout.Tabular.LayoutPolicy (not served by NuGet).
namespace yWorks.Layout.Tabular
{
    public enum LayoutPolicy
    {
        AutoSize = 0,
        FixedSize = 1,
        FromSketch = 2
    }
}
