// Stand-in for ComponentSpace.SAML2.Exceptions.SAMLErrorStatusException (not served by NuGet): an
// identity provider answered with an error status.
namespace ComponentSpace.SAML2.Exceptions
{
    public class SAMLErrorStatusException : SAMLException
    {
        public SAMLErrorStatusException(string message) : base(message)
        {
        }
    }
}
