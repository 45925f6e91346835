// Stand-in for ComponentSpace.Saml2.Configuration.SamlConfiguration (not served by NuGet): the local
// provider and the partner providers of one SAML configuration.
using System.Collections.Generic;

namespace ComponentSpace.Saml2.Configuration
{
    public class SamlConfiguration
    {
        public LocalIdentityProviderConfiguration LocalIdentityProviderConfiguration { get; set; }

        public LocalServiceProviderConfiguration LocalServiceProviderConfiguration { get; set; }

        public IList<PartnerIdentityProviderConfiguration> PartnerIdentityProviderConfigurations { get; set; } = new List<PartnerIdentityProviderConfiguration>();

        public IList<PartnerServiceProviderConfiguration> PartnerServiceProviderConfigurations { get; set; } = new List<PartnerServiceProviderConfiguration>();
    }
}
