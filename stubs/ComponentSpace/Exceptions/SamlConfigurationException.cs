// Stand-in for ComponentSpace.Saml2.Exceptions.SamlConfigurationException (not served by NuGet): a SAML
// configuration that is missing or incomplete. It derives from Exception here because SamlException
// (AspNetCore/SamlException.cs) is not compiled for net48.
using System;

namespace ComponentSpace.Saml2.Exceptions
{
    public class SamlConfigurationException : Exception
    {
        public SamlConfigurationException(string message) : base(message)
        {
        }
    }
}
