// Stand-in for Okta.AspNetCore.OktaMvcOptions (not served by NuGet): the client registration used for
// the OpenID Connect sign-in.
using System.Collections.Generic;
using Okta.AspNet.Abstractions;

namespace Okta.AspNetCore
{
    public class OktaMvcOptions : OktaWebOptions
    {
        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public IList<string> Scope { get; set; } = new List<string> { "openid", "profile" };
    }
}
