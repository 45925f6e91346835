// Stand-in for the Quanenia framework's AssemblyInfo base class (not served by NuGet): only the members
// this product's add-on assemblies override.
namespace QuaneniaSoftware.Products
{
    public abstract class AssemblyInfo
    {
        public abstract AssemblyLicenseType LicenseType { get; }

        public abstract AssemblyPlatform Platform { get; }

        public abstract string ProductCode { get; }

        public abstract int ProductId { get; }
    }
}
