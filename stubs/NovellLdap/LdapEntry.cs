// Stand-in for Novell.Directory.Ldap's LdapEntry and LdapAttributeSet (not served by NuGet): only
// the members this product calls.
using System.Collections.Generic;

namespace Novell.Directory.Ldap
{
    /// <summary>
    /// An entry found by a search: its distinguished name and its attributes.
    /// </summary>
    public class LdapEntry
    {
        private readonly LdapAttributeSet attributes;

        public LdapEntry(string dn, LdapAttributeSet attributes)
        {
            Dn = dn;
            this.attributes = attributes ?? new LdapAttributeSet();
        }

        public string Dn { get; }

        public LdapAttributeSet GetAttributeSet()
        {
            return attributes;
        }
    }

    /// <summary>
    /// The attributes of an entry.
    /// </summary>
    public class LdapAttributeSet : List<LdapAttribute>
    {
    }
}
