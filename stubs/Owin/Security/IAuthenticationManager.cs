// Stand-in for Microsoft.Owin.Security.IAuthenticationManager (not served by NuGet): asks the
// authentication middleware to challenge the user.
namespace Microsoft.Owin.Security
{
    public interface IAuthenticationManager
    {
        AuthenticationResponseChallenge AuthenticationResponseChallenge { get; }

        /// <summary>The signed-in user of the request (null: nobody signed in).</summary>
        System.Security.Claims.ClaimsPrincipal User { get; set; }

        void Challenge(AuthenticationProperties properties, params string[] authenticationTypes);
    }
}
