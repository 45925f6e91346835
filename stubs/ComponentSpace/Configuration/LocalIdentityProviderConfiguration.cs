// Stand-in for ComponentSpace.Saml2.Configuration.LocalIdentityProviderConfiguration (not served by
// NuGet): the local IdP's name (its entity ID).
namespace ComponentSpace.Saml2.Configuration
{
    public class LocalIdentityProviderConfiguration
    {
        public string Name { get; set; }
    }
}
