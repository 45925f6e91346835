// Stand-in for Novell.Directory.Ldap's LdapConnection (not served by NuGet): the search scopes
// this product names, and connect, bind, paged search and disconnect for its LDAP connector; the
// directory work is done by System.DirectoryServices.Protocols.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Protocols = System.DirectoryServices.Protocols;

namespace Novell.Directory.Ldap
{
    /// <summary>
    /// A connection to an LDAP server.
    /// </summary>
    public class LdapConnection : IDisposable
    {
        public const int ScopeBase = 0;
        public const int ScopeOne = 1;
        public const int ScopeSub = 2;

        private const int PageSize = 500;

        private Protocols.LdapConnection connection;

        /// <summary>
        /// Whether Connect opens an SSL connection.
        /// </summary>
        public bool SecureSocketLayer { get; set; }

        /// <summary>
        /// True whenever Connect has run since the last Disconnect, even if the server was never
        /// reached, unlike Novell's Connected, which reports an open connection.
        /// </summary>
        public bool Connected => connection != null;

        public void Connect(string host, int port)
        {
            Disconnect();
            // Nothing is sent to the server here: System.DirectoryServices.Protocols connects at
            // the first bind or request, so an unreachable host fails there, unlike Novell's
            // Connect, which opens the socket itself and throws.
            var conn = new Protocols.LdapConnection(new Protocols.LdapDirectoryIdentifier(host, port));
            conn.SessionOptions.ProtocolVersion = 3;
            conn.SessionOptions.SecureSocketLayer = SecureSocketLayer;
            conn.AuthType = Protocols.AuthType.Anonymous;
            connection = conn;
        }

        /// <summary>
        /// Binds with a simple (plain) bind; an empty name binds anonymously.
        /// </summary>
        public void Bind(string dn, string password)
        {
            // Bind failures surface as System.DirectoryServices.Protocols exceptions rather than
            // Novell's LdapException.
            var conn = RequireConnection();
            if (string.IsNullOrEmpty(dn))
            {
                conn.AuthType = Protocols.AuthType.Anonymous;
                conn.Bind();
            }
            else
            {
                conn.AuthType = Protocols.AuthType.Basic;
                conn.Bind(new NetworkCredential(dn, password));
            }
        }

        /// <summary>
        /// Runs the search a page at a time until every entry (or the constraint's maximum) has
        /// been read.
        /// </summary>
        public Task<List<LdapEntry>> SearchUsingSimplePagingAsync(SearchOptions options, int pageSize = PageSize)
        {
            var conn = RequireConnection();
            return Task.Run(() => Search(conn, options, pageSize > 0 ? pageSize : PageSize));
        }

        public void Disconnect()
        {
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }

        public void Dispose()
        {
            Disconnect();
        }

        private Protocols.LdapConnection RequireConnection()
        {
            if (connection == null)
            {
                throw new InvalidOperationException("The LDAP connection is not open.");
            }
            return connection;
        }

        private static List<LdapEntry> Search(Protocols.LdapConnection conn, SearchOptions options, int pageSize)
        {
            Protocols.SearchScope scope;
            switch (options.Scope)
            {
                case ScopeBase:
                    scope = Protocols.SearchScope.Base;
                    break;
                case ScopeOne:
                    scope = Protocols.SearchScope.OneLevel;
                    break;
                default:
                    scope = Protocols.SearchScope.Subtree;
                    break;
            }

            int maxResults = options.SearchConstraints?.MaxResults ?? 0;
            var request = new Protocols.SearchRequest(options.SearchBase, options.Filter, scope, options.TargetAttributes);
            request.TypesOnly = options.TypesOnly;
            var pageControl = new Protocols.PageResultRequestControl(pageSize);
            request.Controls.Add(pageControl);

            var entries = new List<LdapEntry>();
            while (true)
            {
                var response = (Protocols.SearchResponse)conn.SendRequest(request);
                foreach (Protocols.SearchResultEntry found in response.Entries)
                {
                    if (maxResults > 0 && entries.Count >= maxResults)
                    {
                        return entries;
                    }
                    entries.Add(ToEntry(found));
                }

                byte[] cookie = null;
                foreach (var control in response.Controls)
                {
                    if (control is Protocols.PageResultResponseControl pageResponse)
                    {
                        cookie = pageResponse.Cookie;
                    }
                }

                if (cookie == null || cookie.Length == 0)
                {
                    return entries;
                }
                pageControl.Cookie = cookie;
            }
        }

        private static LdapEntry ToEntry(Protocols.SearchResultEntry found)
        {
            var set = new LdapAttributeSet();
            foreach (Protocols.DirectoryAttribute directoryAttribute in found.Attributes.Values)
            {
                var attribute = new LdapAttribute(directoryAttribute.Name);
                foreach (byte[] value in directoryAttribute.GetValues(typeof(byte[])))
                {
                    attribute.AddValue(value);
                }
                set.Add(attribute);
            }
            return new LdapEntry(found.DistinguishedName, set);
        }
    }
}
