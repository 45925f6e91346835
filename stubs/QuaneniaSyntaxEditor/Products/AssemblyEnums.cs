// Stand-in for the Quanenia framework's AssemblyLicenseType and AssemblyPlatform enums (not served by
// NuGet): only the values this product uses.
namespace QuaneniaSoftware.Products
{
    public enum AssemblyLicenseType
    {
        Advanced
    }

    public enum AssemblyPlatform
    {
        WinForms
    }
}
