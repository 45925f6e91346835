// Stand-in for Katana's authentication manager (Microsoft.Owin.Security, not served by NuGet): a
// challenge answers 401 and records what was challenged in the OWIN environment. No middleware of this
// stand-in turns it into a redirect to an identity provider, so the user stays signed out.
using System;

namespace Microsoft.Owin.Security
{
    internal sealed class AuthenticationManager : IAuthenticationManager
    {
        private const string ChallengeKey = "security.Challenge";
        private const string UserKey = "server.User";

        private readonly IOwinContext _context;

        internal AuthenticationManager(IOwinContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public AuthenticationResponseChallenge AuthenticationResponseChallenge =>
            _context.Environment.TryGetValue(ChallengeKey, out object value) ? value as AuthenticationResponseChallenge : null;

        public System.Security.Claims.ClaimsPrincipal User
        {
            get => _context.Environment.TryGetValue(UserKey, out object value) ? value as System.Security.Claims.ClaimsPrincipal : null;
            set => _context.Environment[UserKey] = value;
        }

        public void Challenge(AuthenticationProperties properties, params string[] authenticationTypes)
        {
            _context.Response.StatusCode = 401;
            _context.Environment[ChallengeKey] = new AuthenticationResponseChallenge(authenticationTypes, properties);
        }
    }
}
