// Stand-in for yFiles' yWorks.Layout.Router.MonotonicPathRestriction (not served by NuGet).
namespace yWorks.Layout.Router
{
    public enum MonotonicPathRestriction
    {
        None = 0,
        Horizontal = 1,
        Vertical = 2,
        Both = 3
    }
}
