/*
 * Connects to an LDAP directory through System.DirectoryServices and turns search results into
 * AlfaDataSet tables whose columns are the external attribute names of the connector's class
 * mapping. OpenConnection must run first, because it builds the shared LdapEntry that the searches
 * root at, and CloseConnection releases it. Query methods build a DirectorySearcher from a filter
 * and attribute list, cap its size from the source's record limits, and hand results to
 * CreateDataSet. CreateDataSet converts each attribute to a typed column value through
 * GetDirectoryAttributeValue and sorts rows by the mapping's sort attributes. Other methods count
 * matches, resolve one distinguished name, or collect related DNs into a string array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.DirectoryServices;
using QuanoLix;

namespace AlfaCore
{

	public class LDAPConnector_V2: AlfaExtLDAPConnector.LDAPConnectionHandlerBase
	{
		/// <summary>
		/// Set by OpenConnection and cleared by CloseConnection; every searcher here except the one
		/// in GetRelationsByAttribute uses it as the search root.
		/// </summary>
		public DirectoryEntry LdapEntry;
		public LDAPConnector_V2(AlfaExtLDAPConnector connector, AlfaExternalSourceConnection connDef) 
			: base(connector, connDef)
		{
		}

		public override AlfaExtLDAPConnector.ProtocolVersions Version
		{
			get { return AlfaExtLDAPConnector.ProtocolVersions.V2; }
		}

		public override string Path
		{
			// Dereferences LdapEntry, so reading Path before OpenConnection or after
			// CloseConnection throws a NullReferenceException.
			get { return LdapEntry.Path; }
		}

		/// <summary>
		/// Credentials are chosen in this order: the explicit userName, then the configured
		/// LoginName and LoginPassword after server-variable substitution, then no explicit
		/// credentials at all.
		/// </summary>
		public override void OpenConnection(string userName, string password)
		{
			// Get Connection String
			string conn = _connector.ModelSource.ApplyServerVarsTo(_connDef.ConnectionString, false);

			// Create LDAP entry. if login name is set, take it
			// over config's login name
			LdapEntry = null;
			// Only userName is tested, so the given password is passed on even when it is empty.
			if (!String.IsNullOrWhiteSpace(userName))
				LdapEntry = new DirectoryEntry(conn, userName, password);
			else if (!String.IsNullOrWhiteSpace(_connDef.LoginName))
            {
                userName = _connector.ModelSource.ApplyServerVarsTo(_connDef.LoginName, false);
				password = _connector.ModelSource.ApplyServerVarsTo(_connDef.LoginPassword, false);
				LdapEntry = new DirectoryEntry(conn, userName, password);
			}
			else
                LdapEntry = new DirectoryEntry(conn);

			// A mode string that cannot be parsed falls back to ServerBind inside
			// GetAuthTypeFromString instead of failing here.
			LdapEntry.AuthenticationType = GetAuthTypeFromString(_connDef.AuthenticationMode);
            
			// force the LDAP entry to actually connect to server
			if (LdapEntry.Properties.Count > 0)
			{
				// DirectoryEntry binds lazily, and reading NativeObject forces the bind. Bad
				// credentials or an unreachable server therefore throw here, not at the first
				// search. The discard exists only for this side effect.
				_ = LdapEntry.NativeObject;
			}
		}

		public override void CloseConnection()
		{
			try
			{
				if (LdapEntry != null)
				{
					// Errors from Dispose or Close are logged at debug level and swallowed, and
					// the finally block nulls the field even when disposal throws.
					LdapEntry.Dispose();
					LdapEntry.Close();
					LdapEntry = null;
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
			}
			finally
			{
				LdapEntry = null;
			}
		}

		/// <summary>
		/// aClassName is not used here; the class comes from ClassMapping.AlfaClass. The method
		/// returns null when that class is missing or the source has no last successful connection.
		/// </summary>
		public override AlfaDataSet GetDataSet(string aClassName, string aCondition)
		{
			AlfaClass cls = _connector.ModelSource.FindClassByName(_connector.ClassMapping.AlfaClass);
			if (cls == null)
				return null;

			AlfaExternalSourceConnection conn = AlfaExternalSourceManager.GetLastSucceedConnection(_connector.Source.SourceID);

			if (conn == null)
				return null;

			string[] attrs = _connector.ClassMapping.GetMappingExternalNames().GetAsArray();
			string filter = _connector.GetExternalObjectSearchFilter(aCondition);
            filter = _connector.ReplaceSpecialCharacters(filter);
			DirectorySearcher mySearcher = new(LdapEntry, filter, attrs);

            // If there are specified maxRecordCount the sizeLimit is set to this number.
            if (_connector.Source.RecordsMaxCount > 0 && _connector.Source.RecordsMaxCount < _connector.Source.RecordsDefaultMaxCount)
                mySearcher.SizeLimit = _connector.Source.RecordsMaxCount;
            else
                mySearcher.SizeLimit = _connector.Source.RecordsDefaultMaxCount;

			AlfaStrArray sortAttrs = _connector.ClassMapping.GetSortAttributeNames();
			// Only the first sort attribute goes to the server, and only when the connection
			// allows sort options. CreateDataSet later sorts client-side by all sort attributes
			// anyway.
			if (conn.UseSortOptions && sortAttrs.Count > 0)
				mySearcher.Sort = new SortOption(sortAttrs[0], SortDirection.Ascending);

			SearchResultCollection results;

            try
			{
            	results = mySearcher.FindAll();
            }
            catch (Exception)
            {
            	// Any failure of the first FindAll leads to exactly one retry with an empty
            	// SortOption; a failure of the retry propagates to the caller.
            	mySearcher.Sort = new SortOption();
            	results = mySearcher.FindAll();
            }


			if (results == null)
				return null;

			AlfaDataSet ds = CreateDataSet(results, cls, false);

			// The collection is disposed only when DisposeAfterQuery is set. The rows already hold
			// the DirectoryEntry objects taken in CreateDataSet.
			if (_connector.DisposeAfterQuery)
				results.Dispose();
			return ds;
		}

		/// <summary>
		/// Returns a single-row data set named "TOTAL" holding the match count as a string; no
		/// attribute values are copied.
		/// </summary>
		public override AlfaDataSet GetDataSetAll(string aClassName, string aCondition)
		{
			AlfaClass cls = _connector.ModelSource.FindClassByName(_connector.ClassMapping.AlfaClass);
			if (cls == null)
				return null;

			AlfaExternalSourceConnection conn = AlfaExternalSourceManager.GetLastSucceedConnection(_connector.Source.SourceID);

			if (conn == null)
				return null;

			string[] attrs = _connector.ClassMapping.GetMappingExternalNames().GetAsArray();
			string filter = _connector.GetExternalObjectSearchFilter(aCondition);
			filter = _connector.ReplaceSpecialCharacters(filter);
			DirectorySearcher mySearcher = new(LdapEntry, filter, attrs);
            // Setting PageSize makes the search page through all matches instead of stopping at
            // one size limit. Any exception during enumeration reports "0", so a zero count can
            // also mean the search failed.
            mySearcher.PageSize = _connector.Source.RecordsDefaultMaxCount;
            
			AlfaDataSet ds = new AlfaDataSet("TOTAL");
			int number = 0;
            try
            {
                foreach (var dse in SafeFindAll(mySearcher))
	            {
	            	number++;
	            }
            }
            catch (Exception)
            {
            	number = 0;
            }

			ds.AddRow(number.ToString());

			return ds;
		}



		/// <summary>
		/// Lazy iterator: FindAll runs only when enumeration starts, so its exceptions surface
		/// inside the caller's foreach. The using disposes the collection when the loop ends or is
		/// left early.
		/// </summary>
		private IEnumerable<SearchResult> SafeFindAll(DirectorySearcher searcher)
		{
		    using (var results = searcher.FindAll())
		    {
		        foreach (SearchResult r in results)
		        {
		            yield return r;
		        }
		    }
		}


		/// <summary>
		/// Keys-only lookup: at most one result, a ten-minute client timeout, and only key
		/// attributes as columns. aCondition is used as the filter exactly as given, without the
		/// special-character replacement of the mapping-based overload.
		/// </summary>
		public override AlfaDataSet GetDataSet(string aClassName, string userDN, string aCondition, AlfaStrArray anAttrs)
		{
			
			// Retrieve the torlafen class
			AlfaClass cls = _connector.ModelSource.FindClassByName(aClassName);

			// check if torlafen class exists, else report error
			if (cls == null)
				_connector.ThrowNewSystemException(String.Format(Tr.Translate("Class {0} not found"), aClassName));
			
			// A null anAttrs yields a null property list, which makes DirectorySearcher load all
			// attributes.
			string[] attrs = anAttrs?.GetAsArray();
			DirectorySearcher mySearcher = new(LdapEntry, aCondition, attrs);
			mySearcher.SizeLimit = 1;
			mySearcher.ClientTimeout = new TimeSpan(0, 10, 0);

			using SearchResultCollection results = mySearcher.FindAll();
			
			// No match gives null rather than an empty data set.
			if (results == null || results.Count == 0)
				return null;

			return CreateDataSet(results, cls, true);
		}

		public override AlfaDataSet GetDataSet(string aClassName, string aCondition, AlfaStrArray anAttrs)
		{
			AlfaClass cls = _connector.ModelSource.FindClassByName(aClassName);
			if (cls == null)
				_connector.ThrowNewSystemException(String.Format(Tr.Translate("Class {0} not found"), aClassName));

			string[] attrs = anAttrs?.GetAsArray();

			// Same as the overload above but with all mapped columns, an explicit subtree scope
			// and the record-limit rule of GetDataSet.
			DirectorySearcher mySearcher = new(LdapEntry, aCondition, attrs, SearchScope.Subtree);
            
			// If there are specified maxRecordCount the sizeLimit is set to this number.
            if (_connector.Source.RecordsMaxCount > 0 && _connector.Source.RecordsMaxCount < _connector.Source.RecordsDefaultMaxCount)
                mySearcher.SizeLimit = _connector.Source.RecordsMaxCount;
            else
                mySearcher.SizeLimit = _connector.Source.RecordsDefaultMaxCount;
			
			mySearcher.ClientTimeout = new TimeSpan(0, 10, 0);
			using SearchResultCollection results = mySearcher.FindAll();
			
			if (results == null || results.Count == 0)
				return null;

			return CreateDataSet(results, cls, false);
		}

		/// <summary>
		/// Columns are built first from the mapping. Attributes without an AlfaProperty are
		/// skipped, and a column's type falls back to String when the class has no matching
		/// property. The first delimiter seen for a column name wins.
		/// </summary>
		protected AlfaDataSet CreateDataSet(SearchResultCollection aResults, AlfaClass aClass, bool bOnlyKeys)
		{
			AlfaDataSet result = new AlfaDataSet();

			// parse and create columns
            Dictionary<string, string> attrDelimiters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // When bOnlyKeys is set, only key attributes become columns. Attributes with no
            // TorlafenProperty never become columns.
            for (int i = 0; i < _connector.ClassMapping.Attributes.Count; i++)
				if (!bOnlyKeys || _connector.ClassMapping.Attributes[i].IsKey)
				{
					AlfaValueType valType = AlfaValueType.String;

					AlfaExternalAttribute attr = _connector.ClassMapping.Attributes[i];
					if (!String.IsNullOrWhiteSpace(attr.AlfaProperty))
					{
						// use external attribute name for result columns
						string columnName = _connector.ClassMapping.Attributes[i].ExternalName;

						// get Torlafen type for this data column;
						AlfaProperty prop = aClass.GetProperty(attr.AlfaProperty);
						if (prop != null)
							valType = prop.Type;
						
						result.AddColumn(columnName, valType, false);

                        // Collect delimiters for each attribute
                        if (!attrDelimiters.ContainsKey(columnName))
                            attrDelimiters.Add(columnName, attr.Delimiter);
					}
				}

			// no rows yet
			if (aResults.Count == 0)
				return result;

			// add rows for each result
			result.Columns.CaseInsensitive = true;
			foreach (System.DirectoryServices.SearchResult srchResult in aResults)
			{
                System.DirectoryServices.ResultPropertyCollection resProps = srchResult.Properties;
				AlfaDataSetRow resRow = null;
                foreach (string aProp in resProps.PropertyNames)
                {                    
                    int colIndex = result.Columns.IndexOf(aProp);
                    // Returned properties with no matching column are ignored.
                    if (colIndex != -1)
                    {
                        AlfaValueType colType = result.GetColumnType(colIndex);                        
                        string sDelimiter = attrDelimiters.ContainsKey(aProp) ? attrDelimiters[aProp] : string.Empty;

                        object attrValue = GetDirectoryAttributeValue(resProps[aProp], colType, sDelimiter);
                        if (attrValue != null)
                        {
                            // GetDirectoryAttributeValue never returns null on the shown paths. A
                            // row is thus created on the first mapped property of a result, and a
                            // result with no mapped properties adds no row.
                            if (resRow == null)
                            {
                                resRow = result.AddEmptyRow();
                                DirectoryEntry rowEntry = srchResult.GetDirectoryEntry();
                                // Tag keeps the DN and UserData keeps the entry itself;
                                // GetRelationsByAttribute later roots its search at UserData of
                                // the first row.
                                resRow.Tag = rowEntry.GetDistinguishedName();
                                resRow.UserData = rowEntry; 
                            }
                                 resRow[colIndex].Set(attrValue);
                            
                        }
                    }
                }                
			}

			result.Columns.CaseInsensitive = false;
			
			// Set references to all rows (rows need to be references for detail recognition / searches)
			for (int i = 0; i < result.Count; i++)
				result[i].Reference = new AlfaReference(aClass.Id, -(i + 1), 0);

			if (result != null)
			{

				// Client-side sort uses every sort attribute, unlike the server sort in
				// GetDataSet, which uses only the first.
				AlfaStrArray sortAttrs = _connector.ClassMapping.GetSortAttributeNames();
				if (sortAttrs.Count > 0)
				{
					result.SortColumns.Adjoin(sortAttrs);
					result.Sort();
				}
			}
			return result;
		}

		/// <summary>
		/// Takes the first match only. No match is reported through ThrowNewLoginException.
		/// </summary>
		public override string GetDistinguishedName(string aSearchFilter, AlfaStrArray anAttrs)
		{
			string[] attrs = anAttrs?.GetAsArray();
			DirectorySearcher mySearcher = new(LdapEntry, aSearchFilter, attrs, SearchScope.Subtree);
            
			// If there are specified maxRecordCount the sizeLimit is set to this number.
            if (_connector.Source.RecordsMaxCount > 0 && _connector.Source.RecordsMaxCount < _connector.Source.RecordsDefaultMaxCount)
                mySearcher.SizeLimit = _connector.Source.RecordsMaxCount;
            else
                mySearcher.SizeLimit = _connector.Source.RecordsDefaultMaxCount;
			mySearcher.ClientTimeout = new TimeSpan(0, 10, 0);

			SearchResult entry = mySearcher.FindOne();

			if (entry == null)
				_connector.ThrowNewLoginException();
			
			DirectoryEntry dirEntry = entry.GetDirectoryEntry();

			string host = "";
			int port = 0;
			string dn = "";

			// The entry's ADsPath is split into host, port and DN; host and port are discarded and
			// only the DN is returned.
			if (!AlfaExtLDAPConnector.ParseConnectionString(dirEntry.Path, ref host, ref port, out dn))
				_connector.ThrowNewSystemException(Tr.Translate("Invalid connection string"));
				   	
			return dn;
		}

		public override void GetRelationsByQuery(AlfaDataSet ds, string aSearchFilter, AlfaStrArray relDNs)
		{
			// ds is not used. A null property list loads all attributes, and results are appended
			// to relDNs without clearing it.
			DirectorySearcher mySearcher = new DirectorySearcher(LdapEntry, aSearchFilter, null, SearchScope.Subtree);
			mySearcher.ClientTimeout = new TimeSpan(0, 10, 0);

			foreach (SearchResult mySearch in SafeFindAll(mySearcher))
			{
				using DirectoryEntry entry = mySearch.GetDirectoryEntry();
				if (entry == null)
					continue;

				string dn = entry.GetDistinguishedName();
				if (!String.IsNullOrWhiteSpace(dn))
					relDNs.Add(dn);
			}
		}

		public override void GetRelationsByAttribute(AlfaDataSet ds, string aSearchFilter, string extAttr, AlfaStrArray relDNs)
		{
			// This is a base-scope search rooted at the first row's DirectoryEntry (UserData, else Tag). It
			// reads the single attribute extAttr, whose value is treated as a DN.
			DirectorySearcher mySearcher = new DirectorySearcher((ds[0].UserData as DirectoryEntry) ?? (ds[0].Tag as DirectoryEntry), aSearchFilter, new string[] { extAttr }, SearchScope.Base);
			mySearcher.ClientTimeout = new TimeSpan(0, 10, 0);

			string dn;
			foreach (SearchResult mySearch in SafeFindAll(mySearcher))
			{
				// All values of extAttr are joined into one string with the default "\r\n"
				// delimiter, so a multi-valued attribute such as "cn=a" and "cn=b" is added as the
				// single item "cn=a\r\ncn=b".
				dn = GetDirectoryAttributeValue(mySearch.Properties[extAttr], AlfaValueType.String, string.Empty) as string;
				if (!String.IsNullOrWhiteSpace(dn))
					relDNs.Add(dn);
			}
		}
		
		/// <summary>
		/// A null or empty collection gives "". Strings and UTF-8-decoded byte arrays are trimmed
		/// and joined by the delimiter, with "\r\n" as the default; for example, " a " and "b" with
		/// ";" give "a;b". Values of other types are ignored.
		/// </summary>
		private object GetDirectoryAttributeValue(ResultPropertyValueCollection attrValues, AlfaValueType aPropType, string sDelimiter)
        {

            if (attrValues == null || attrValues.Count == 0)
				return "";

			string attrStr = "";

			string sUseDelimiter = !string.IsNullOrWhiteSpace(sDelimiter) ? sDelimiter : "\r\n";

			foreach (Object o in attrValues)
			{
				if (o == null)
					continue;

				if (o.GetType() == typeof(byte[]))
                {
					// For a Picture column, the first binary value is returned at once as an
					// image, dropping any text gathered so far.
					if (aPropType == AlfaValueType.Picture)
                        return  new AlfaImage("", (byte[])o);

                    string str = Encoding.UTF8.GetString((byte[])o);
					str = str.Trim();
					if (attrStr != "")
						attrStr += sUseDelimiter;
					attrStr += str;
				}

				if (o.GetType() == typeof(string))
                {
					string str = (string)o;
					str = str.Trim();
					if (attrStr != "")
						attrStr += sUseDelimiter;
					attrStr += str;
				}

				if (o.GetType() == typeof(int))
                {
					// The first int value ends the loop: it is returned as an int for Integer
					// columns, else as its string form, and earlier or later values are dropped.
					if (aPropType == AlfaValueType.Integer)
						return (int)o;

					return o.ToString();
				}
			}

			// Remove trailing newlines
			attrStr = attrStr.TrimEnd('\r', '\n');
			// TrimEnd removes any trailing run of the delimiter's characters, not just one whole
			// delimiter; with delimiter ", " the text "x,," becomes "x".
			attrStr = attrStr.TrimEnd(sUseDelimiter.ToCharArray());

			return attrStr;
		}

		/// <summary>
		/// "SSL" must match exactly. Other names are parsed case-insensitively, and Enum.Parse also
		/// accepts comma-separated flag lists such as "Secure, Sealing". Null, empty or unknown
		/// names are logged, and ServerBind is returned.
		/// </summary>
		public AuthenticationTypes GetAuthTypeFromString(string aTypeName)
		{
			AuthenticationTypes result = AuthenticationTypes.ServerBind;

			// This is helper string which isn't directly a member of the AuthentificationTypes enum class.
			if (aTypeName == "SSL")
				return AuthenticationTypes.SecureSocketsLayer;

			// Otherwise all strings in config must pass Parse
            try
			{
				result = (AuthenticationTypes)Enum.Parse(typeof(AuthenticationTypes), aTypeName, true);
			}
			catch (Exception ex)
            {
            	LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
            }
			
			return result;
		}

		/// <summary>
		/// Returns an empty string for every input; search results are converted through the
		/// private overload that takes a ResultPropertyValueCollection.
		/// </summary>
		public override string GetDirectoryAttributeValue(object anDirectoryAttr, string sUseDelimiter)
		{
			return string.Empty;
		}
    }
}
