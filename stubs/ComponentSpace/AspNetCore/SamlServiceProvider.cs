// Stand-in for ComponentSpace.Saml2's ISamlServiceProvider and its results and events (not served by
// NuGet). No SAML implementation is available in this build, so every sign-in or sign-out call refuses
// with a SamlException; a sign-in never succeeds through this stand-in.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Protocols;
using Microsoft.AspNetCore.Http;

namespace ComponentSpace.Saml2
{
    public interface ISpSsoResult
    {
        string UserID { get; }

        IList<SamlAttribute> Attributes { get; }

        string RelayState { get; }
    }

    public interface ISloResult
    {
        bool IsResponse { get; }
    }

    public class SamlServiceProviderEvents
    {
        public Action<HttpContext, SamlAssertion> OnSamlAssertionReceived { get; set; }

        public Func<HttpContext, LogoutRequest, LogoutRequest> OnLogoutRequestCreated { get; set; }

        public Action<HttpContext, LogoutResponse, string> OnLogoutResponseReceived { get; set; }

        public Action<HttpContext, LogoutRequest, string> OnLogoutRequestReceived { get; set; }
    }

    public interface ISamlServiceProvider
    {
        SamlServiceProviderEvents Events { get; }

        Task InitiateSsoAsync(string partnerName = null, string relayState = null);

        Task<ISpSsoResult> ReceiveSsoAsync();

        Task InitiateSloAsync(string partnerName = null, string logoutReason = null, string relayState = null);

        Task<ISloResult> ReceiveSloAsync();

        Task SendSloAsync(string errorMessage = null);
    }

    /// <summary>
    /// Unlike the ComponentSpace library, whose service provider sends and receives SAML sign-in
    /// and logout messages with the partner identity provider, this stub has each method return a
    /// faulted task holding a SamlException, so awaiting any of them throws and no sign-in or
    /// logout completes.
    /// </summary>
    public class SamlServiceProvider : ISamlServiceProvider
    {
        internal const string NotAvailable = "SAML single sign-on is not available: the ComponentSpace SAML library is not part of this build.";

        public SamlServiceProviderEvents Events { get; } = new SamlServiceProviderEvents();

        public Task InitiateSsoAsync(string partnerName = null, string relayState = null)
        {
            return Task.FromException(new SamlException(NotAvailable));
        }

        public Task<ISpSsoResult> ReceiveSsoAsync()
        {
            return Task.FromException<ISpSsoResult>(new SamlException(NotAvailable));
        }

        public Task InitiateSloAsync(string partnerName = null, string logoutReason = null, string relayState = null)
        {
            return Task.FromException(new SamlException(NotAvailable));
        }

        public Task<ISloResult> ReceiveSloAsync()
        {
            return Task.FromException<ISloResult>(new SamlException(NotAvailable));
        }

        public Task SendSloAsync(string errorMessage = null)
        {
            return Task.FromException(new SamlException(NotAvailable));
        }
    }
}
