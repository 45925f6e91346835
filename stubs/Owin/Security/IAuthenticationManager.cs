// Stand-in for Microsoft.Owin.Security.IAuthenticationManager (not served by NuGet): asks the
// authentication middleware to challenge the user.
namespace Microsoft.Owin.Security
{
    public interface IAuthenticationManager
    {
        AuthenticationResponseChallenge AuthenticationResponseChallenge { get; }

        void Challenge(AuthenticationProperties properties, params string[] authenticationTypes);
    }
}
