// Stand-in for Novell.Directory.Ldap's SearchOptions (not served by NuGet): only the members this
// product calls.
namespace Novell.Directory.Ldap
{
    /// <summary>
    /// What a search asks for: where to start, how deep to go, the filter and the attributes.
    /// </summary>
    public class SearchOptions
    {
        public SearchOptions(string searchBase, int scope, string filter, string[] targetAttributes, bool typesOnly, LdapSearchConstraints searchConstraints)
        {
            SearchBase = searchBase;
            Scope = scope;
            Filter = filter;
            TargetAttributes = targetAttributes;
            TypesOnly = typesOnly;
            SearchConstraints = searchConstraints;
        }

        public string SearchBase { get; }

        /// <summary>
        /// One of LdapConnection.ScopeBase, ScopeOne or ScopeSub.
        /// </summary>
        public int Scope { get; }

        public string Filter { get; }

        public string[] TargetAttributes { get; }

        public bool TypesOnly { get; }

        public LdapSearchConstraints SearchConstraints { get; }
    }
}
