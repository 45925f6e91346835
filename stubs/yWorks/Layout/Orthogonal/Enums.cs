// Stand-in for yFiles' small enums of yWorks.Layout.Orthogonal (not served by NuGet).
namespace yWorks.Layout.Orthogonal
{
    public enum LayoutStyle
    {
        Normal = 0,
        Uniform = 1,
        Box = 2,
        Mixed = 3,
        NormalTree = 4,
        FixedMixed = 5,
        FixedBox = 6
    }

    public enum TreeLayoutStyle
    {
        None = 0,
        Integrated = 1,
        CompactIntegrated = 2,
        AspectRatio = 3,
        Default = 4
    }
}
