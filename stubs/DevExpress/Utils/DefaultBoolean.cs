// Stand-in for DevExpress.Utils.DefaultBoolean (not served by NuGet).
namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        True,
        False,
        Default
    }
}
