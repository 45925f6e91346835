// Stand-in for Okta.AspNet.Abstractions.OktaWebOptions (not served by NuGet): the Okta org and the
// authorization server that issues the tokens.
namespace Okta.AspNet.Abstractions
{
    public class OktaWebOptions
    {
        /// <summary>The Okta org URL, e.g. https://example.okta.com.</summary>
        public string OktaDomain { get; set; }

        /// <summary>The custom authorization server; empty means the org authorization server.</summary>
        public string AuthorizationServerId { get; set; }
    }
}
