// Stand-in for ComponentSpace.Saml2.Configuration.Certificate (not served by NuGet): where a
// certificate is kept, as a file (FileName, Password) or in a store (StoreName, StoreLocation, Thumbprint).
namespace ComponentSpace.Saml2.Configuration
{
    public class Certificate
    {
        public string FileName { get; set; }

        public string Password { get; set; }

        public string StoreName { get; set; }

        public string StoreLocation { get; set; }

        public string Thumbprint { get; set; }
    }
}
