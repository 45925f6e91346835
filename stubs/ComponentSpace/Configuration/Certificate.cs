// Stand-in for ComponentSpace.Saml2.Configuration.Certificate (not served by NuGet): where a
// certificate is kept, as a file (FileName, Password) or in a store (StoreName, StoreLocation and its
// Thumbprint, SerialNumber or SubjectName).
namespace ComponentSpace.Saml2.Configuration
{
    public class Certificate
    {
        public string FileName { get; set; }

        public string Password { get; set; }

        public string StoreName { get; set; }

        public string StoreLocation { get; set; }

        public string Thumbprint { get; set; }

        public string SerialNumber { get; set; }

        public string SubjectName { get; set; }
    }
}
