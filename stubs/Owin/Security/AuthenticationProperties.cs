// Stand-in for Microsoft.Owin.Security.AuthenticationProperties (not served by NuGet): the state kept
// across a sign-in, such as where to return afterwards.
using System;
using System.Collections.Generic;

namespace Microsoft.Owin.Security
{
    public class AuthenticationProperties
    {
        private const string RedirectUriKey = ".redirect";

        public IDictionary<string, string> Dictionary { get; } = new Dictionary<string, string>(StringComparer.Ordinal);

        public string RedirectUri
        {
            get => Dictionary.TryGetValue(RedirectUriKey, out string value) ? value : null;
            set
            {
                if (value != null)
                {
                    Dictionary[RedirectUriKey] = value;
                }
                else
                {
                    Dictionary.Remove(RedirectUriKey);
                }
            }
        }
    }
}
