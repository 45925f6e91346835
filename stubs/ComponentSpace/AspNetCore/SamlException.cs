// Stand-in for ComponentSpace.Saml2.Exceptions.SamlException (not served by NuGet): the error every
// SAML call of this stand-in raises, since no SAML sign-in is available in this build.
using System;

namespace ComponentSpace.Saml2.Exceptions
{
    public class SamlException : Exception
    {
        public SamlException(string message) : base(message)
        {
        }

        public SamlException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
