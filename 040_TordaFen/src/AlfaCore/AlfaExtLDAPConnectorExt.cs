/*
 * Queries an LDAP v3 directory over SSL for one external source and turns the search results into
 * AlfaDataSet rows. OpenConnection binds LdapConn with basic credentials. It has to run before any
 * search, because every query sends its request through that field; CloseConnection disposes and
 * clears it. The search methods build a SearchRequest from a base DN, a filter and attribute
 * names, then hand the entries to CreateDataSet. CreateDataSet lays out columns from the
 * connector's class mapping and fills them through the string GetDirectoryAttributeValue. A small
 * extension class reads the distinguished name out of a DirectoryEntry path.
 */
using QuanoLix;
using AlfaImage = QuanoLix.AlfaImage;
using AlfaStrArray = QuanoLix.AlfaStrArray;
using AlfaValueType = QuanoLix.AlfaValueType;
using System.IO;
using System.Net;
using System.DirectoryServices.Protocols;
using System.Security.Cryptography.X509Certificates;
using static AlfaCore.AlfaExtLDAPConnector;
using System.Text;
using System.Collections.Generic;
using System;

namespace AlfaCore
{
    /// <summary>
    /// Protocol-version-3 handler that keeps one bound LdapConnection and reads the connection
    /// definition and class mapping held by the base class through _connDef and _connector.
    /// </summary>
    public class LDAPConnector_V3 : LDAPConnectionHandlerBase
    {
        #region Fields (1) 

        /// <summary>
        /// Null before OpenConnection and after CloseConnection; the search methods use it without
        /// a null check, so they need an open connection.
        /// </summary>
        public LdapConnection LdapConn;

        #endregion Fields 

        #region Constructors (1) 

        public LDAPConnector_V3(AlfaExtLDAPConnector connector, AlfaExternalSourceConnection connDef)
            : base(connector, connDef)
        {
        }

        #endregion Constructors 

        #region Properties (2) 

        public override ProtocolVersions Version
        {
            get { return ProtocolVersions.V3; }
        }

        public override string Path
        {
            get
            {
                // Returns the stored connection string without the server-variable expansion that
                // OpenConnection applies.
                return _connDef.ConnectionString;
            }
        }

        #endregion Properties 

        #region Methods (16)

        // Public Methods (13) 

        public override void OpenConnection(string aUserName, string aPassword)
        {
            try
            {
                LogHelper.WriteDebug(LogSubjects.General, string.Format("OpenConnection_V3: connection={0}", _connDef.ConnectionString));

                // Server variables are expanded first, so the stored string may hold placeholders.
                string url = _connector.ModelSource.ApplyServerVarsTo(_connDef.ConnectionString);
                // Stored credentials are used only when the caller passes a blank user name and
                // the definition has a login name; otherwise the caller's values are bound as
                // given, blank or not.
                if (string.IsNullOrWhiteSpace(aUserName) && !string.IsNullOrWhiteSpace(_connDef.LoginName))
                {
                    aUserName = _connector.ModelSource.ApplyServerVarsTo(_connDef.LoginName);
                    aPassword = _connector.ModelSource.ApplyServerVarsTo(_connDef.LoginPassword);
                }
                if (url.StartsWith("LDAPS://"))
                {
                    url = url.Replace("LDAPS://", "");
                }
                // Disposes any earlier connection so reopening does not leave it open.
                CloseConnection();
                LdapConn = new LdapConnection(url);
                var sessionOptions = LdapConn.SessionOptions;
                sessionOptions.ProtocolVersion = 3;
                sessionOptions.SecureSocketLayer = true;
                LdapConn.AuthType = AuthType.Basic;
                var cred = new NetworkCredential(aUserName, aPassword);
                LdapConn.Credential = cred;
                // Bind sends the credentials now, so wrong credentials or an unreachable server
                // fail here rather than at the first search.
                LdapConn.Bind();
            }
            catch (Exception exc)
            {
                // Disposes a partly built connection so LdapConn is null after a failed open; the
                // exception is then logged and rethrown.
                CloseConnection();
                LogHelper.WriteError(LogSubjects.General, "Open LDAPV3 Connection", exc);
                throw exc;
            }
        }

        /// <summary>
        /// Does nothing when no connection is open; dispose errors are logged and swallowed, and
        /// the finally block clears LdapConn in every case.
        /// </summary>
        public override void CloseConnection()
        {
            if (LdapConn != null)
            {
                try
                {
                    LdapConn.Dispose();
                }
                catch (System.Exception exc)
                {
                    LogHelper.WriteError(LogSubjects.General, "Close LDAPV3 Connection", exc);
                }
                finally
                {
                    LdapConn = null;
                }
            }
        }

        /// <summary>
        /// The class comes from the connector's class mapping, not from aClassName, which only
        /// appears in the debug log. Returns null when that class is unknown, when no successful
        /// connection is recorded for the source, or when the search finds nothing.
        /// </summary>
        public override AlfaDataSet GetDataSet(string aClassName, string aCondition)
        {
            try
            {
                LogHelper.WriteDebug(LogSubjects.General, string.Format("FindOne_V3: dn={0} filter={1}", _connDef.BaseDN, aClassName));
                AlfaClass aClass = _connector.ModelSource.FindClassByName(_connector.ClassMapping.AlfaClass);
                if (aClass == null)
                {
                    return null;
                }
                // Only the mapped external attribute names are requested, and those are the only
                // names CreateDataSet can place in columns.
                string[] attributesToSearchFor = _connector.ClassMapping.GetMappingExternalNames().GetAsArray();
                string strFilter = _connector.GetExternalObjectSearchFilter(aCondition);
                strFilter = _connector.ReplaceSpecialCharacters(strFilter);

                // The recorded connection is only checked for null; the search itself goes through
                // LdapConn.
                var c = AlfaExternalSourceManager.GetLastSucceedConnection(_connector.Source.SourceID);
                if (c == null)
                {
                    return null;
                }
                SearchRequest request = new SearchRequest(_connDef.BaseDN, strFilter, SearchScope.Subtree, attributesToSearchFor);
                SearchResponse result = LdapConn.SendRequest(request) as SearchResponse;
                if (result == null || result.Entries.Count == 0)
                {
                    return null;
                }
                return CreateDataSet(result.Entries, aClass, false);
            }
            catch (Exception exc)
            {
                LogHelper.WriteError(LogSubjects.General, "FindOne_V3", exc);
                throw exc;
            }
        }

        /// <summary>
        /// Counts matches instead of returning them: the result is a set named TOTAL with one row
        /// holding the count as a string, or null under the same conditions as GetDataSet.
        /// </summary>
        public override AlfaDataSet GetDataSetAll(string aClassName, string aCondition)
        {
            AlfaClass aClass = _connector.ModelSource.FindClassByName(_connector.ClassMapping.AlfaClass);
            if (aClass == null)
            {
                return null;
            }

            var c = AlfaExternalSourceManager.GetLastSucceedConnection(_connector.Source.SourceID);
            if (c == null)
            {
                return null;
            }
            string[] attributesToSearchFor = _connector.ClassMapping.GetMappingExternalNames().GetAsArray();
            string strFilter = _connector.GetExternalObjectSearchFilter(aCondition);
            strFilter = _connector.ReplaceSpecialCharacters(strFilter);
            SearchRequest request = new SearchRequest(_connDef.BaseDN, strFilter, SearchScope.Subtree, attributesToSearchFor);
            // Caps the returned entries at the source's default maximum.
            request.SizeLimit = _connector.Source.RecordsDefaultMaxCount;
            SearchResponse result;
            try
            {
                result = LdapConn.SendRequest(request) as SearchResponse;
            }
            catch (DirectoryOperationException exc) when (exc.Response != null && exc.Response.ResultCode == ResultCode.SizeLimitExceeded)
            {
                result = exc.Response as SearchResponse;
            }
            if (result == null || result.Entries.Count == 0)
            {
                return null;
            }

            AlfaDataSet ds = new AlfaDataSet("TOTAL");
            int count = 0;
            // Any exception while enumerating turns the count into 0 instead of failing the call.
            try
            {
                foreach (SearchResultEntry entry in SafeFindAll(result))
                {
                    count++;
                }
            }
            catch (Exception)
            {
                count = 0;
            }

            ds.AddRow(count.ToString());
            return ds;
        }

        /// <summary>
        /// Yields the response's entries one at a time, so the enumeration runs inside the caller's
        /// try block.
        /// </summary>
        private IEnumerable<SearchResultEntry> SafeFindAll(SearchResponse response)
        {
            foreach (SearchResultEntry entry in response.Entries)
            {
                yield return entry;
            }
        }

        /// <summary>
        /// Searches below userDN and keeps only key columns. aCondition is used as the filter
        /// without the special-character replacement, and anAttrs must not be null. An unknown
        /// class is passed to ThrowNewSystemException.
        /// </summary>
        public override AlfaDataSet GetDataSet(string aClassName, string userDN, string aCondition, AlfaStrArray anAttrs)
        {
            AlfaClass aClass = _connector.ModelSource.FindClassByName(aClassName);
            if (aClass == null)
            {
                _connector.ThrowNewSystemException(string.Format(Tr.Translate("Class {0} not found"), aClassName));
            }
            SearchRequest request = new SearchRequest(userDN, aCondition, SearchScope.Subtree, anAttrs.GetAsArray());
            SearchResponse result = LdapConn.SendRequest(request) as SearchResponse;
            if (result == null || result.Entries.Count == 0)
            {
                return null;
            }
            return CreateDataSet(result.Entries, aClass, true);
        }

        /// <summary>
        /// Works like the other overloads but is rooted at the base DN and keeps all mapped
        /// columns; a null anAttrs sends a null attribute list.
        /// </summary>
        public override AlfaDataSet GetDataSet(string aClassName, string aCondition, AlfaStrArray anAttrs)
        {
            AlfaClass aClass = _connector.ModelSource.FindClassByName(aClassName);
            if (aClass == null)
            {
                _connector.ThrowNewSystemException(string.Format(Tr.Translate("Class {0} not found"), aClassName));
            }
            string[] attributesToSearchFor = anAttrs != null ? anAttrs.GetAsArray() : null;
            SearchRequest request = new SearchRequest(_connDef.BaseDN, aCondition, SearchScope.Subtree, attributesToSearchFor);
            // RecordsMaxCount is used only when it is positive and below the default. A max of 50
            // with a default of 1000 gives 50; a max of 0 or 2000 gives 1000.
            if (_connector.Source.RecordsMaxCount > 0 && _connector.Source.RecordsMaxCount < _connector.Source.RecordsDefaultMaxCount)
            {
                request.SizeLimit = _connector.Source.RecordsMaxCount;
            }
            else
            {
                request.SizeLimit = _connector.Source.RecordsDefaultMaxCount;
            }
            // The server-side time limit is ten minutes here and in the searches below.
            request.TimeLimit = new TimeSpan(0, 10, 0);
            
            SearchResponse result = LdapConn.SendRequest(request) as SearchResponse;
            if (result == null || result.Entries.Count == 0)
            {
                return null;
            }
            return CreateDataSet(result.Entries, aClass, false);
        }

        /// <summary>
        /// Only mapped attributes with a non-blank AlfaProperty get a column, and bOnlyKeys
        /// restricts them further to key attributes. Each column is named by the external name and
        /// typed from the class property, or String when that property is missing.
        /// </summary>
        protected AlfaDataSet CreateDataSet(SearchResultEntryCollection aResults, AlfaClass aClass, bool bOnlyKeys)
        {
            AlfaDataSet ds = new AlfaDataSet();

            // Case-insensitive so lookups by the directory's attribute names match; for duplicate
            // external names the first delimiter is kept.
            var fieldDelimiters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < _connector.ClassMapping.Attributes.Count; i++)
            {
                AlfaExternalAttribute attr = _connector.ClassMapping.Attributes[i];
                if (bOnlyKeys && !attr.IsKey)
                {
                    continue;
                }
                AlfaValueType propType = AlfaValueType.String;
                if (!string.IsNullOrWhiteSpace(attr.AlfaProperty))
                {
                    string strName = _connector.ClassMapping.Attributes[i].ExternalName;
                    AlfaProperty prop = aClass.GetProperty(attr.AlfaProperty);
                    if (prop != null)
                    {
                        propType = prop.Type;
                    }
                    ds.AddColumn(strName, propType, false);
                    if (!fieldDelimiters.ContainsKey(strName))
                    {
                        fieldDelimiters.Add(strName, attr.Delimiter);
                    }
                }
            }

            // With no entries the set is returned with its columns but no rows.
            if (aResults.Count == 0)
            {
                return ds;
            }
            // Lets IndexOf below match attribute names whose case differs from the mapping.
            ds.Columns.CaseInsensitive = true;
            foreach (SearchResultEntry result in aResults)
            {
                // A row is created only when the first non-empty mapped value appears, so an entry
                // without such values adds no row. The row's Tag keeps the entry's DN, which
                // GetRelationsByAttribute later reads.
                AlfaDataSetRow newRow = null;
                foreach (System.DirectoryServices.Protocols.DirectoryAttribute attr in result.Attributes.Values)
                {
                    int index = ds.Columns.IndexOf(attr.Name);
                    // Returned attributes that have no column are skipped.
                    if (index == -1)
                    {
                        continue;
                    }
                    AlfaValueType propType = ds.GetColumnType(index);
                    // Multi-valued attributes are joined with the mapped delimiter, or with CRLF
                    // when none is set.
                    string delimiter = fieldDelimiters.ContainsKey(attr.Name) ? fieldDelimiters[attr.Name] : string.Empty;
                    string value = GetDirectoryAttributeValue(attr, delimiter);
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (newRow == null)
                        {
                            newRow = ds.AddEmptyRow();
                            newRow.Tag = result.DistinguishedName;
                        }
                        newRow[index].Set(value);
                    }
                }
            }
            // Each row gets a negative id by position: the first row gets -1, the second -2, and
            // so on. This runs before sorting, so after the sort the ids follow the original
            // order, not the sorted one.
            for (int i = 0; i < ds.Count; i++)
            {
                ds[i].Reference = new AlfaReference(aClass.Id, -(i + 1), 0);
            }
            if (ds != null)
            {
                // Sorting runs only when the mapping names sort attributes.
                AlfaStrArray sortArr = _connector.ClassMapping.GetSortAttributeNames();
                if (sortArr.Count > 0)
                {
                    ds.SortColumns.Adjoin(sortArr);
                    ds.Sort();
                }
            }

            return ds;
        }

        /// <summary>
        /// Appends to relDNs the DN of every entry under the base DN that matches the filter,
        /// skipping blank ones; ds is not used.
        /// </summary>
        public override void GetRelationsByQuery(AlfaDataSet ds, string aSearchFilter, AlfaStrArray relDNs)
        {
            // Only dn is requested, because each entry's DistinguishedName is all that is read.
            SearchRequest request = new SearchRequest(_connDef.BaseDN, aSearchFilter, SearchScope.Subtree, new string[] { "dn" });
            request.TimeLimit = new TimeSpan(0, 10, 0);
            SearchResponse result = LdapConn.SendRequest(request) as SearchResponse;
            foreach (SearchResultEntry entry in result.Entries)
            {
                string dn = entry.DistinguishedName;
                if (string.IsNullOrWhiteSpace(dn))
                {
                    continue;
                }
                relDNs.Add(dn);
            }
        }

        /// <summary>
        /// Reads extAttr from the entry whose DN is stored in the Tag of the first row of ds, so ds
        /// needs at least one row built by CreateDataSet.
        /// </summary>
        public override void GetRelationsByAttribute(AlfaDataSet ds, string aSearchFilter, string extAttr, AlfaStrArray relDNs)
        {
            // Base scope tests the filter against that one entry only.
            SearchRequest request = new SearchRequest(ds[0].Tag as string, aSearchFilter, SearchScope.Base, new string[] { extAttr });
            request.TimeLimit = new TimeSpan(0, 10, 0);
            SearchResponse result = LdapConn.SendRequest(request) as SearchResponse;
            foreach (SearchResultEntry entry in result.Entries)
            {
                // All values are joined with CRLF into one string, so a multi-valued attribute is
                // added to relDNs as a single item rather than one item per value.
                string dn = GetDirectoryAttributeValue(entry.Attributes[extAttr], AlfaValueType.String) as string;
                if (string.IsNullOrWhiteSpace(dn))
                {
                    continue;
                }
                relDNs.Add(dn);
            }
        }

        /// <summary>
        /// Returns the DN of the first entry under the base DN that matches the filter and calls
        /// ThrowNewLoginException when nothing matches; anAttrs must not be null.
        /// </summary>
        public override string GetDistinguishedName(string aSearchFilter, AlfaStrArray anAttrs)
        {
            LogHelper.WriteDebug(LogSubjects.General, string.Format("FindAll_V3: dn={0} filter={1}", _connDef.BaseDN, aSearchFilter));

            SearchRequest request = new SearchRequest(_connDef.BaseDN, aSearchFilter, SearchScope.Subtree, anAttrs.GetAsArray());
            request.TimeLimit = new TimeSpan(0, 10, 0);
            SearchResponse result = LdapConn.SendRequest(request) as SearchResponse;
            if (result == null || result.Entries.Count == 0)
            {
                _connector.ThrowNewLoginException();
            }
            return result.Entries[0].DistinguishedName;
        }

        #region AlfaCore
        /// <summary>
        /// Returns an AlfaImage of the first binary value when the type is Picture. For an int
        /// value it returns that value at once, as an int or as a string, and drops any values
        /// gathered before it. Otherwise it trims strings and UTF-8-decoded bytes and joins them
        /// with CRLF, so " a " and "b" give "a\r\nb". A null or empty attribute gives an empty
        /// string.
        /// </summary>
        private object GetDirectoryAttributeValue(System.DirectoryServices.Protocols.DirectoryAttribute attrValues, AlfaValueType aPropType)
        {
            if (attrValues == null || attrValues.Count == 0)
            {
                return "";
            }
            string val = "";
            string delim = "\r\n";

            foreach (object innerObj in attrValues)
            {
                if (innerObj == null)
                {
                    continue;
                }

                if (innerObj.GetType() == typeof(byte[]))
                {
                    if (aPropType == AlfaValueType.Picture)
                    {
                        return new AlfaImage("", (byte[])innerObj);
                    }
                    string tmpVal = System.Text.Encoding.UTF8.GetString((byte[])innerObj);
                    tmpVal = tmpVal.Trim();
                    if (val != "")
                    {
                        val += delim;
                    }
                    val += tmpVal;
                }
                if (innerObj.GetType() == typeof(string))
                {
                    string tmpVal = (string)innerObj;
                    tmpVal = tmpVal.Trim();
                    if (val != "")
                    {
                        val += delim;
                    }
                    val += tmpVal;
                }
                if (innerObj.GetType() == typeof(int))
                {
                    if (aPropType == AlfaValueType.Integer)
                    {
                        return (int)innerObj;
                    }
                    else
                    {
                        return innerObj.ToString();
                    }
                }
            }
            // Removes the trailing CRLF left when the last value trims to empty; for example, "a"
            // followed by " " gives "a".
            val = val.TrimEnd('\r', '\n');
            return val;
        }

        /// <summary>
        /// Used by CreateDataSet. It joins string and byte values the same way as the method above,
        /// but with the given delimiter, or CRLF when the delimiter is blank, so values "a" and "b"
        /// with ";" give "a;b".
        /// </summary>
        public override string GetDirectoryAttributeValue(object anDirectoryAttr, string sDelimiter)
        {
            string val = "";
            string delim = !string.IsNullOrWhiteSpace(sDelimiter) ? sDelimiter : "\r\n";

            foreach (object innerObj in (anDirectoryAttr as System.DirectoryServices.Protocols.DirectoryAttribute))
            {
                if (innerObj.GetType() == typeof(byte[]))
                {
                    string tmpVal = System.Text.Encoding.UTF8.GetString((byte[])innerObj);
                    tmpVal = tmpVal.Trim();
                    if (val != "")
                    {
                        val += delim;
                    }
                    val += tmpVal;
                }
                if (innerObj.GetType() == typeof(string))
                {
                    string tmpVal = (string)innerObj;
                    tmpVal = tmpVal.Trim();
                    if (val != "")
                    {
                        val += delim;
                    }
                    val += tmpVal;
                }
            }
            val = val.TrimEnd('\r', '\n');
            val = val.TrimEnd(delim);
            return val;
        }
        #endregion AlfaCore
        #endregion Methods 
    }


    /// <summary>
    /// Reads the DN part of a DirectoryEntry path with the connector's connection-string parser.
    /// The host and port it parses are discarded, and a path that cannot be parsed raises
    /// AlfaSystemException.
    /// </summary>
    public static class DictionaryEntryExtension
    {
        public static string GetDistinguishedName(this System.DirectoryServices.DirectoryEntry entry)
        {
            string host = "";
            int port = 0;
            string dn;
            if (!AlfaExtLDAPConnector.ParseConnectionString(entry.Path, ref host, ref port, out dn))
            {
                throw new AlfaSystemException(Tr.Translate("invalid connection string"));
            }
            return dn;
        }
    }

}  // namespace AlfaCore
