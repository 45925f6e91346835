// Stand-in for Novell.Directory.Ldap's LdapSearchConstraints (not served by NuGet): only the
// members this product calls.
namespace Novell.Directory.Ldap
{
    /// <summary>
    /// Limits for a search.
    /// </summary>
    public class LdapSearchConstraints
    {
        /// <summary>
        /// The most entries a search returns; 0 means no limit.
        /// </summary>
        public int MaxResults { get; set; } = 1000;
    }
}
