// Stand-in for ComponentSpace.SAML2.SAMLServiceProvider (not served by NuGet): the classic ASP.NET
// service-provider calls. No SAML implementation is available in this build, so every call refuses
// with a SAMLException; a sign-in never succeeds through this stand-in.
using System.Web;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2
{
    public static class SAMLServiceProvider
    {
        internal const string NotAvailable = "SAML single sign-on is not available: the ComponentSpace SAML library is not part of this build.";

        public static void InitiateSSO(HttpResponse httpResponse, string relayState, string partnerIdP)
        {
            throw new SAMLException(NotAvailable);
        }

        public static void ReceiveSSO(HttpRequest httpRequest, out bool isInResponseTo, out string partnerIdP, out string authnContext,
            out string userName, out SAMLAttribute[] attributes, out string relayState)
        {
            isInResponseTo = false;
            partnerIdP = null;
            authnContext = null;
            userName = null;
            attributes = null;
            relayState = null;
            throw new SAMLException(NotAvailable);
        }

        public static void InitiateSLO(HttpResponse httpResponse, string logoutReason, string partnerIdP)
        {
            throw new SAMLException(NotAvailable);
        }

        public static void ReceiveSLO(HttpRequest httpRequest, out bool isRequest, out string logoutReason, out string partnerIdP, out string relayState)
        {
            isRequest = false;
            logoutReason = null;
            partnerIdP = null;
            relayState = null;
            throw new SAMLException(NotAvailable);
        }

        public static void SendSLO(HttpResponse httpResponse, string errorMessage)
        {
            throw new SAMLException(NotAvailable);
        }
    }
}
