// Stand-in for ComponentSpace.Saml2.Configuration.LocalServiceProviderConfiguration (not served by
// NuGet): the local SP's name (its entity ID), its certificates and its assertion consumer URL.
using System.Collections.Generic;

namespace ComponentSpace.Saml2.Configuration
{
    public class LocalServiceProviderConfiguration
    {
        public string Name { get; set; }

        public string AssertionConsumerServiceUrl { get; set; }

        public IList<Certificate> LocalCertificates { get; set; } = new List<Certificate>();
    }
}
