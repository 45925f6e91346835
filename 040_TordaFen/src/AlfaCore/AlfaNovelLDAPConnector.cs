/*
 * Wraps Novell's LdapConnection as an LDAP handler whose queries return AlfaDataSets or DN lists.
 * Connect parses the url into host and port and binds, and stores the connection in LdapConn only
 * when both succeed. Every search needs an open connection: SearchLDAPPagingAsync throws while
 * LdapConn is null, so an OpenConnection overload must run first. All queries go through Search,
 * which blocks on the paged search and caps results with maxResults. CreateDataSet then turns the
 * entries into rows, using the connector's class mapping for columns, types, delimiters and sort
 * order.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Novell.Directory.Ldap;
using static AlfaCore.AlfaExtLDAPConnector;

namespace AlfaCore
{
    /// <summary>
    /// LDAP handler over Novell's LdapConnection: the fallback handler of AlfaExtLDAPConnector for
    /// a connection whose protocol version is neither V2 nor V3, and the directory client of the
    /// Active Directory import set (ADIF_ADImportSet), which searches page by page.
    /// </summary>
    public class AlfaNovelLDAPConnector : LDAPConnectionHandlerBase
    {
        #region Fields

        /// <summary>
        /// Connect uses these when the url gives no usable port: 389 without SSL, 636 with it.
        /// </summary>
        private const int DefaultPort = 389;
        private const int DefaultSslPort = 636;

        /// <summary>
        /// Set only after both connect and bind succeed and reset to null by CloseConnection, so a
        /// non-null value means an open, bound connection.
        /// </summary>
        public LdapConnection LdapConn;

        /// <summary>
        /// Only the url constructor sets this, and only the Task-returning OpenConnection reads it;
        /// the other OpenConnection chooses SSL from the url's scheme instead.
        /// </summary>
        private readonly bool _sslMode;
        /// <summary>
        /// Path returns this; the Task-returning OpenConnection replaces it with the url it
        /// connects to.
        /// </summary>
        private string _connectionString = "";

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The handler of an external source connection; SSL is used when its connection string
        /// starts with LDAPS://.
        /// </summary>
        public AlfaNovelLDAPConnector(AlfaExtLDAPConnector connector, AlfaExternalSourceConnection connDef)
            : base(connector, connDef)
        {
            // OpenConnection does not use this copy; it reads the definition's string again and
            // passes it through ApplyServerVarsTo.
            _connectionString = connDef.ConnectionString;
        }

        /// <summary>
        /// A client for an LDAP url (LDAP://host[:port]/baseDN) without an external source, as the
        /// import set uses it; bSSLMode asks for an SSL connection.
        /// </summary>
        public AlfaNovelLDAPConnector(bool bSSLMode, string connectionString)
        {
            _sslMode = bSSLMode;
            _connectionString = connectionString;
        }

        #endregion Constructors

        #region Properties

        public override ProtocolVersions Version
        {
            // This handler serves connections whose version is neither V2 nor V3, so it reports
            // NA.
            get { return ProtocolVersions.NA; }
        }

        public override string Path
        {
            get { return _connectionString; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Resolves the url and, when no user is given, the stored login, then connects with SSL
        /// chosen by the url's scheme.
        /// </summary>
        public override void OpenConnection(string aUserName, string aPassword)
        {
            try
            {
                LogHelper.WriteDebug(LogSubjects.General, string.Format("OpenConnection_Novell: connection={0}", _connDef.ConnectionString));

                string url = _connector.ModelSource.ApplyServerVarsTo(_connDef.ConnectionString);
                // As for V3: the stored login is used only when the caller passed no user name.
                if (string.IsNullOrWhiteSpace(aUserName) && !string.IsNullOrWhiteSpace(_connDef.LoginName))
                {
                    aUserName = _connector.ModelSource.ApplyServerVarsTo(_connDef.LoginName);
                    aPassword = _connector.ModelSource.ApplyServerVarsTo(_connDef.LoginPassword);
                }
                bool bSsl = url.StartsWith("LDAPS://", StringComparison.OrdinalIgnoreCase);
                Connect(url, bSsl, aUserName, aPassword);
            }
            catch (Exception exc)
            {
                // A failed open leaves no connection behind; the bare throw rethrows with the
                // original stack.
                CloseConnection();
                LogHelper.WriteError(LogSubjects.General, "Open Novell LDAP Connection", exc);
                throw;
            }
        }

        /// <summary>
        /// Connects to the host and port of the LDAP url aConnectionString and binds with the given
        /// login (anonymously when the user name is empty).
        /// </summary>
        public Task OpenConnection(string aConnectionString, string aUserName, string aPassword)
        {
            // The url is stored first so Path reports it even while connecting; a connect or bind
            // error surfaces through the returned task.
            _connectionString = aConnectionString;
            return Task.Run(() => Connect(aConnectionString, _sslMode, aUserName, aPassword));
        }

        /// <summary>
        /// Errors from Disconnect are logged, not thrown, and LdapConn is nulled in every case, so
        /// the next Connect starts clean.
        /// </summary>
        public override void CloseConnection()
        {
            if (LdapConn != null)
            {
                try
                {
                    LdapConn.Disconnect();
                }
                catch (Exception exc)
                {
                    LogHelper.WriteError(LogSubjects.General, "Close Novell LDAP Connection", exc);
                }
                finally
                {
                    LdapConn = null;
                }
            }
        }

        /// <summary>
        /// All entries of the search, read page by page.
        /// </summary>
        public Task<List<LdapEntry>> SearchLDAPPagingAsync(SearchOptions searchOptions)
        {
            // Searching requires an open connection from OpenConnection.
            if (LdapConn == null)
            {
                throw new InvalidOperationException(Tr.Translate("The LDAP connection is not open."));
            }
            // The library's simple-paging search reads the result page by page and returns all
            // entries together.
            return LdapConn.SearchUsingSimplePagingAsync(searchOptions);
        }

        public override AlfaDataSet GetDataSet(string aClassName, string aCondition)
        {
            LogHelper.WriteDebug(LogSubjects.General, string.Format("FindOne_Novell: dn={0} filter={1}", _connDef.BaseDN, aClassName));
            // The class comes from the connector's class mapping, not from aClassName.
            AlfaClass aClass = _connector.ModelSource.FindClassByName(_connector.ClassMapping.AlfaClass);
            if (aClass == null)
            {
                return null;
            }
            // Only the mapped external attributes are requested, and special characters in the
            // filter built from aCondition are replaced before searching.
            string[] attributesToSearchFor = _connector.ClassMapping.GetMappingExternalNames().GetAsArray();
            string strFilter = _connector.GetExternalObjectSearchFilter(aCondition);
            strFilter = _connector.ReplaceSpecialCharacters(strFilter);
            // With no recorded successful connection for this source the method returns null
            // without searching.
            if (AlfaExternalSourceManager.GetLastSucceedConnection(_connector.Source.SourceID) == null)
            {
                return null;
            }
            List<LdapEntry> entries = Search(_connDef.BaseDN, LdapConnection.ScopeSub, strFilter, attributesToSearchFor, 0);
            // No match gives null, not an empty data set.
            if (entries.Count == 0)
            {
                return null;
            }
            return CreateDataSet(entries, aClass, false);
        }

        /// <summary>
        /// A single-row "TOTAL" data set with the number of entries found (at most
        /// RecordsDefaultMaxCount), as V3 gives it.
        /// </summary>
        public override AlfaDataSet GetDataSetAll(string aClassName, string aCondition)
        {
            AlfaClass aClass = _connector.ModelSource.FindClassByName(_connector.ClassMapping.AlfaClass);
            if (aClass == null)
            {
                return null;
            }
            if (AlfaExternalSourceManager.GetLastSucceedConnection(_connector.Source.SourceID) == null)
            {
                return null;
            }
            string[] attributesToSearchFor = _connector.ClassMapping.GetMappingExternalNames().GetAsArray();
            string strFilter = _connector.GetExternalObjectSearchFilter(aCondition);
            strFilter = _connector.ReplaceSpecialCharacters(strFilter);
            // The count is taken from a search capped at RecordsDefaultMaxCount: with a cap of 500
            // and 800 matches, the single cell holds "500".
            List<LdapEntry> entries = Search(_connDef.BaseDN, LdapConnection.ScopeSub, strFilter, attributesToSearchFor, _connector.Source.RecordsDefaultMaxCount);
            if (entries.Count == 0)
            {
                return null;
            }
            AlfaDataSet ds = new AlfaDataSet("TOTAL");
            ds.AddRow(entries.Count.ToString());
            return ds;
        }

        public override AlfaDataSet GetDataSet(string aClassName, string userDN, string aCondition, AlfaStrArray anAttrs)
        {
            AlfaClass aClass = _connector.ModelSource.FindClassByName(aClassName);
            if (aClass == null)
            {
                _connector.ThrowNewSystemException(string.Format(Tr.Translate("Class {0} not found"), aClassName));
            }
            // This overload searches below userDN rather than BaseDN, passes aCondition unchanged
            // and builds key columns only.
            List<LdapEntry> entries = Search(userDN, LdapConnection.ScopeSub, aCondition, anAttrs.GetAsArray(), 0);
            if (entries.Count == 0)
            {
                return null;
            }
            return CreateDataSet(entries, aClass, true);
        }

        public override AlfaDataSet GetDataSet(string aClassName, string aCondition, AlfaStrArray anAttrs)
        {
            AlfaClass aClass = _connector.ModelSource.FindClassByName(aClassName);
            if (aClass == null)
            {
                _connector.ThrowNewSystemException(string.Format(Tr.Translate("Class {0} not found"), aClassName));
            }
            // A null anAttrs passes a null attribute list to the search.
            string[] attributesToSearchFor = anAttrs != null ? anAttrs.GetAsArray() : null;
            // As for V3: RecordsMaxCount applies only when positive and below the default.
            int maxResults = _connector.Source.RecordsDefaultMaxCount;
            // For example, a default of 1000 and RecordsMaxCount 200 give 200, while 0 or 5000
            // leave 1000.
            if (_connector.Source.RecordsMaxCount > 0 && _connector.Source.RecordsMaxCount < _connector.Source.RecordsDefaultMaxCount)
            {
                maxResults = _connector.Source.RecordsMaxCount;
            }
            List<LdapEntry> entries = Search(_connDef.BaseDN, LdapConnection.ScopeSub, aCondition, attributesToSearchFor, maxResults);
            if (entries.Count == 0)
            {
                return null;
            }
            return CreateDataSet(entries, aClass, false);
        }

        public override void GetRelationsByQuery(AlfaDataSet ds, string aSearchFilter, AlfaStrArray relDNs)
        {
            // Only the DN is requested; entries with a blank DN are skipped, and matches are
            // appended to relDNs.
            List<LdapEntry> entries = Search(_connDef.BaseDN, LdapConnection.ScopeSub, aSearchFilter, new string[] { "dn" }, 0);
            foreach (LdapEntry entry in entries)
            {
                if (string.IsNullOrWhiteSpace(entry.Dn))
                {
                    continue;
                }
                relDNs.Add(entry.Dn);
            }
        }

        /// <summary>
        /// Reads the attribute extAttr of the entry named by the first row's Tag (its DN).
        /// </summary>
        public override void GetRelationsByAttribute(AlfaDataSet ds, string aSearchFilter, string extAttr, AlfaStrArray relDNs)
        {
            // ScopeBase reads only the entry at the first row's DN, so ds needs at least one row
            // whose Tag holds a DN.
            List<LdapEntry> entries = Search(ds[0].Tag as string, LdapConnection.ScopeBase, aSearchFilter, new string[] { extAttr }, 0);
            foreach (LdapEntry entry in entries)
            {
                foreach (LdapAttribute attr in entry.GetAttributeSet())
                {
                    if (!string.Equals(attr.Name, extAttr, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    // A null delimiter leaves only whitespace trimming.
                    string dn = GetDirectoryAttributeValue(attr, null);
                    if (!string.IsNullOrWhiteSpace(dn))
                    {
                        relDNs.Add(dn);
                    }
                }
            }
        }

        /// <summary>
        /// The DN of the first entry matching the filter; no match is a failed login.
        /// </summary>
        public override string GetDistinguishedName(string aSearchFilter, AlfaStrArray anAttrs)
        {
            LogHelper.WriteDebug(LogSubjects.General, string.Format("FindAll_Novell: dn={0} filter={1}", _connDef.BaseDN, aSearchFilter));
            // One result is enough, so the search is capped at 1.
            List<LdapEntry> entries = Search(_connDef.BaseDN, LdapConnection.ScopeSub, aSearchFilter, anAttrs.GetAsArray(), 1);
            if (entries.Count == 0)
            {
                // No match is reported through ThrowNewLoginException.
                _connector.ThrowNewLoginException();
            }
            return entries[0].Dn;
        }

        /// <summary>
        /// The trimmed text value of an LdapAttribute, with any trailing line breaks and delimiter
        /// characters removed; "" for a missing attribute.
        /// </summary>
        public override string GetDirectoryAttributeValue(object anDirectoryAttr, string sUseDelimiter)
        {
            // Anything that is not an LdapAttribute gives "".
            LdapAttribute attr = anDirectoryAttr as LdapAttribute;
            string val = attr?.StringValue;
            if (string.IsNullOrEmpty(val))
            {
                return "";
            }
            // Example: " a;b; " with delimiter ";" becomes "a;b;" after trimming, then "a;b".
            val = val.Trim().TrimEnd('\r', '\n');
            if (!string.IsNullOrWhiteSpace(sUseDelimiter))
            {
                // Each character of the delimiter is trimmed on its own, so ",;" strips trailing
                // commas and semicolons in any mix.
                val = val.TrimEnd(sUseDelimiter.ToCharArray());
            }
            return val;
        }

        // Private Methods

        /// <summary>
        /// Connects to the host and port of the LDAP url and binds; the port defaults to 636 with
        /// SSL and 389 without.
        /// </summary>
        private void Connect(string url, bool bSsl, string aUserName, string aPassword)
        {
            // Only the host and port of the url are used; its path, such as a base DN, is ignored
            // here.
            Uri uri = new Uri(url);
            int port = uri.IsDefaultPort || uri.Port <= 0 ? (bSsl ? DefaultSslPort : DefaultPort) : uri.Port;
            // Any earlier connection is closed first, so a failed reconnect leaves LdapConn null
            // rather than holding the old one.
            CloseConnection();
            LdapConnection conn = new LdapConnection();
            try
            {
                conn.SecureSocketLayer = bSsl;
                conn.Connect(uri.Host, port);
                conn.Bind(aUserName, aPassword);
            }
            catch
            {
                // The half-open connection is disposed before rethrowing; LdapConn is assigned
                // only after a successful bind.
                conn.Dispose();
                throw;
            }
            LdapConn = conn;
        }

        private List<LdapEntry> Search(string baseDN, int scope, string aFilter, string[] attrs, int maxResults)
        {
            // The cap travels as a search constraint; callers pass 0, 1 or a record count from the
            // source.
            LdapSearchConstraints constraints = new LdapSearchConstraints { MaxResults = maxResults };
            SearchOptions options = new SearchOptions(baseDN, scope, aFilter, attrs, false, constraints);
            // Result blocks until all pages are read and wraps failures in an AggregateException;
            // a null result becomes an empty list, so callers can check Count.
            return SearchLDAPPagingAsync(options).Result ?? new List<LdapEntry>();
        }

        /// <summary>
        /// One row per entry with a mapped value, as V3's CreateDataSet: the columns are the mapped
        /// external names (only the keys with bOnlyKeys), the row's Tag is the entry's DN.
        /// </summary>
        private AlfaDataSet CreateDataSet(List<LdapEntry> aResults, AlfaClass aClass, bool bOnlyKeys)
        {
            AlfaDataSet ds = new AlfaDataSet();
            var fieldDelimiters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Each mapped attribute with an AlfaProperty becomes a column typed by that property,
            // or String when the class has no such property; only key attributes with bOnlyKeys.
            for (int i = 0; i < _connector.ClassMapping.Attributes.Count; i++)
            {
                AlfaExternalAttribute attr = _connector.ClassMapping.Attributes[i];
                if (bOnlyKeys && !attr.IsKey)
                {
                    continue;
                }
                if (!string.IsNullOrWhiteSpace(attr.AlfaProperty))
                {
                    AlfaValueType propType = AlfaValueType.String;
                    string strName = attr.ExternalName;
                    AlfaProperty prop = aClass.GetProperty(attr.AlfaProperty);
                    if (prop != null)
                    {
                        propType = prop.Type;
                    }
                    ds.AddColumn(strName, propType, false);
                    // For duplicate external names, the first attribute's delimiter is kept.
                    if (!fieldDelimiters.ContainsKey(strName))
                    {
                        fieldDelimiters.Add(strName, attr.Delimiter);
                    }
                }
            }
            // With no entries the data set keeps its columns but has no rows.
            if (aResults.Count == 0)
            {
                return ds;
            }
            // Column lookup ignores case, so a returned "sAMAccountName" matches a column mapped
            // as "samaccountname".
            ds.Columns.CaseInsensitive = true;
            foreach (LdapEntry entry in aResults)
            {
                // The row is created only at the first non-empty mapped value, so an entry without
                // one adds no row and row indexes need not match entry indexes.
                AlfaDataSetRow newRow = null;
                foreach (LdapAttribute attr in entry.GetAttributeSet())
                {
                    int index = ds.Columns.IndexOf(attr.Name);
                    if (index == -1)
                    {
                        continue;
                    }
                    string delimiter = fieldDelimiters.ContainsKey(attr.Name) ? fieldDelimiters[attr.Name] : string.Empty;
                    string value = GetDirectoryAttributeValue(attr, delimiter);
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (newRow == null)
                        {
                            newRow = ds.AddEmptyRow();
                            // The DN in Tag is what GetRelationsByAttribute later searches from.
                            newRow.Tag = entry.Dn;
                        }
                        newRow[index].Set(value);
                    }
                }
            }
            for (int i = 0; i < ds.Count; i++)
            {
                // Rows get negative ids in the order they were added: rows 0, 1 and 2 get -1, -2
                // and -3 with the class id.
                ds[i].Reference = new AlfaReference(aClass.Id, -(i + 1), 0);
            }
            // Sorting runs only when the mapping names sort attributes, after the references are
            // set.
            AlfaStrArray sortArr = _connector.ClassMapping.GetSortAttributeNames();
            if (sortArr.Count > 0)
            {
                ds.SortColumns.Adjoin(sortArr);
                ds.Sort();
            }
            return ds;
        }

        #endregion Methods
    }
}
