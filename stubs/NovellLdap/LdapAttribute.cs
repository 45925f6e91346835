// Stand-in for Novell.Directory.Ldap's LdapAttribute (not served by NuGet): only the members this
// product calls.
using System.Collections.Generic;
using System.Text;

namespace Novell.Directory.Ldap
{
    /// <summary>
    /// One attribute of a directory entry, with its values as bytes.
    /// </summary>
    public class LdapAttribute
    {
        private readonly List<byte[]> values = new List<byte[]>();

        public LdapAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// The first value as UTF-8 text, or null when the attribute has no value.
        /// </summary>
        public string StringValue => values.Count == 0 ? null : Encoding.UTF8.GetString(values[0]);

        /// <summary>
        /// The first value's bytes, or null when the attribute has no value.
        /// </summary>
        public byte[] ByteValue => values.Count == 0 ? null : (byte[])values[0].Clone();

        internal void AddValue(byte[] value)
        {
            values.Add(value);
        }
    }
}
