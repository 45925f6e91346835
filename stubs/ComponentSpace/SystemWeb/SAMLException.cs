// Stand-in for ComponentSpace.SAML2.Exceptions.SAMLException (not served by NuGet): the error every
// SAML call of this stand-in raises, since no SAML sign-in is available in this build.
using System;

namespace ComponentSpace.SAML2.Exceptions
{
    public class SAMLException : Exception
    {
        public SAMLException(string message) : base(message)
        {
        }

        public SAMLException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
