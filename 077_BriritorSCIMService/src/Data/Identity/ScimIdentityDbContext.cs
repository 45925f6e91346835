using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace Briritor.SCIM.Service.Data.Identity
{
    /// <summary>The store of the service's administrators (ASP.NET Core Identity).</summary>
    public class ScimIdentityDbContext : IdentityDbContext<ScimIdentityUser>
    {
        public ScimIdentityDbContext(DbContextOptions<ScimIdentityDbContext> options) : base(options)
        {
        }
    }
}
