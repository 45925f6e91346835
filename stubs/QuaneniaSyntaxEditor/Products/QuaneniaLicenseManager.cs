// Stand-in for the Quanenia framework's QuaneniaLicenseManager (not served by NuGet): only the members
// this product calls. It records the licensee and key it is given; it checks nothing and grants nothing.
namespace QuaneniaSoftware.Products
{
    public static class QuaneniaLicenseManager
    {
        private static string licensee;
        private static string licenseKey;

        public static void RegisterLicense(string licensee, string licenseKey)
        {
            QuaneniaLicenseManager.licensee = licensee;
            QuaneniaLicenseManager.licenseKey = licenseKey;
        }
    }
}
