// Stand-in for ComponentSpace.Saml2.Configuration.PartnerServiceProviderConfiguration (not served by
// NuGet): a partner SP's endpoints, signing options and certificates.
using System.Collections.Generic;

namespace ComponentSpace.Saml2.Configuration
{
    public class PartnerServiceProviderConfiguration
    {
        public string Name { get; set; }

        public string AssertionConsumerServiceUrl { get; set; }

        public string SingleLogoutServiceUrl { get; set; }

        public string SingleLogoutServiceResponseUrl { get; set; }

        public bool WantAuthnRequestSigned { get; set; }

        public bool SignAssertion { get; set; }

        public IList<Certificate> PartnerCertificates { get; set; } = new List<Certificate>();
    }
}
