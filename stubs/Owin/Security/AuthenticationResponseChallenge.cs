// Stand-in for Microsoft.Owin.Security.AuthenticationResponseChallenge (not served by NuGet): the
// authentication types a response challenges, with the sign-in state.
namespace Microsoft.Owin.Security
{
    public class AuthenticationResponseChallenge
    {
        public AuthenticationResponseChallenge(string[] authenticationTypes, AuthenticationProperties properties)
        {
            AuthenticationTypes = authenticationTypes ?? new string[0];
            Properties = properties ?? new AuthenticationProperties();
        }

        public string[] AuthenticationTypes { get; }

        public AuthenticationProperties Properties { get; }
    }
}
