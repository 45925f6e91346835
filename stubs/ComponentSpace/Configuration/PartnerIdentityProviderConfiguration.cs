// Stand-in for ComponentSpace.Saml2.Configuration.PartnerIdentityProviderConfiguration (not served by
// NuGet): a partner IdP's endpoints, signing options and certificates.
using System.Collections.Generic;

namespace ComponentSpace.Saml2.Configuration
{
    public class PartnerIdentityProviderConfiguration
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string SingleSignOnServiceUrl { get; set; }

        public string SingleLogoutServiceUrl { get; set; }

        public string SingleLogoutServiceResponseUrl { get; set; }

        public bool SignAuthnRequest { get; set; }

        public bool SignLogoutRequest { get; set; }

        public bool SignLogoutResponse { get; set; }

        public bool WantAssertionSigned { get; set; }

        public bool WantLogoutRequestSigned { get; set; }

        public bool WantLogoutResponseSigned { get; set; }

        public IList<Certificate> PartnerCertificates { get; set; } = new List<Certificate>();
    }
}
