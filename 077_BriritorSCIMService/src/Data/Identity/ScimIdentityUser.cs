using Microsoft.AspNetCore.Identity;

namespace Briritor.SCIM.Service.Data.Identity
{
    /// <summary>An administrator of the SCIM service (signs in with a password and an authenticator).</summary>
    public class ScimIdentityUser : IdentityUser
    {
    }
}
