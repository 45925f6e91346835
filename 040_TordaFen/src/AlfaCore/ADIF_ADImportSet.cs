/*
 * Imports directory entries from an LDAP server into temporary database tables as one step of an
 * import scheme. The connection URL, credentials, authentication mode, child import entries and
 * SQL commands are loaded and saved as XML by ReadXml and WriteXml. UploadTables opens one LDAP
 * connection and keeps it in a field. For each runtime-active entry that has a temp table, it runs
 * every "DataUpload" DML command through UploadEntryData. That method builds search options from
 * the entry's attribute columns and the command text, runs a paged search, and inserts one row per
 * LDAP entry that yields a usable string or date value. The rows are flushed in chunks inside one
 * transaction.
 */
using System;

using System.IO;

using System.Data;
using System.Data.SqlTypes;
using System.Linq;

using System.Xml;

using QuanoLix;

using Novell.Directory.Ldap;


namespace AlfaCore
{
  /// <summary>
  ///  Import set of Active Directory.
  ///  Import set provides a collection of entries.
  /// </summary>
  public class ADIF_ADImportSet : ADIF_ImportSet
  {
    /// <summary>
    /// Element name written by WriteXml; ReadXml does not check the element name it is positioned
    /// on.
    /// </summary>
    public const string XMLTAG = "ADImportSet";

    /// <summary>
    /// Set and opened by UploadTables and read by UploadEntryData, so UploadEntryData only works
    /// while UploadTables is running.
    /// </summary>
    AlfaNovelLDAPConnector _anNovelLDAPCon;

    /// <summary>
    /// Connection string for external database
    /// </summary>
    private string connectionString = "";

    private string userName = "";
    private string password = "";
    /// <summary>
    /// With this default, GetAuthTypeFromString returns false, so the connector is created without
    /// SSL.
    /// </summary>
    private string authenticationMode = "ServerBind";

    /// <summary>
    /// Build ActiveImportSet 
    /// Some of ADIF_ImportSet level can be overrided at ImportEntry level. 
    /// </summary>
    /// <param name="aScheme"></param>
    public ADIF_ADImportSet(ADIF_ImportScheme aScheme) : base(aScheme) { }

    public string ConnectionString
    {
      get { return connectionString; }
      set { connectionString = value; }
    }

    public string UserName { get { return userName; } set { userName = value; } }
    public string Password { get { return password; } set { password = value; } }

    public string AuthenticationMode
    {
      get { return authenticationMode; }
      set { authenticationMode = value; }
    }

    public void Init(AlfaModelSource aMS)
    {
    }

    /// <summary>
    /// Return whether the authentication mode requires SSL
    /// </summary>
    protected bool GetAuthTypeFromString(string aTypeName)
    {
      // Only "SSL", "Secure" or "SecureSocketsLayer", in any letter case, select SSL; null, blank,
      // "ServerBind" or any other text gives false.
      if (!String.IsNullOrWhiteSpace(aTypeName)
          && (
              String.Equals(aTypeName, "SSL", StringComparison.OrdinalIgnoreCase)
                    || String.Equals(aTypeName, "Secure", StringComparison.OrdinalIgnoreCase) ||
                    String.Equals(aTypeName, "SecureSocketsLayer", StringComparison.OrdinalIgnoreCase)
              )
          )
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Read ADIF_ADImportSet from XML 
    /// Expected XML Schema 
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
      // Clearing first means that reading the same object twice replaces its children instead of
      // appending duplicates.
      entries.Clear();
      commands.Clear();

      // Base-class attributes are read before this class's own attributes, which are picked out by
      // name in the loop below; unknown names are ignored.
      ReadXmlAttributes(reader);

      for (int i = 0; i < reader.AttributeCount; i++)
      {
        reader.MoveToAttribute(i);
        if (reader.Name == "Comments")
          comments = reader.Value;
        else if (reader.Name == "IsActive")
          try
          {
            // XmlConvert.ToBoolean accepts only "true", "false", "1" or "0", so the value is
            // lower-cased first to allow "True". Any other value is logged and bActive keeps its
            // previous value.
            bActive = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.ADIF, ex.Message, ex);
          }
        else if (reader.Name == "ConnectionString")
          connectionString = reader.Value;
        else if (reader.Name == "UserName")
          userName = reader.Value;
        else if (reader.Name == "Password")
          password = reader.Value;
        else if (reader.Name == "AuthenticationMode")
          authenticationMode = reader.Value;
      }

      // Moves back from the last attribute to the element so IsEmptyElement can be checked; a
      // self-closing element has no children to read.
      reader.MoveToElement();
      if (reader.IsEmptyElement)
        return;

      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          // Child elements other than ImportEntry and SqlCommand are skipped. Their own children
          // are still visited by this loop, and their end tags end the loop at the first
          // EndElement.
          case XmlNodeType.Element:
            if (reader.Name == "ImportEntry")
            {
              // The entry gets the scheme and a back-reference to this set before it reads its own
              // XML, so its ReadXml can use set-level settings.
              ADIF_ImportEntry entry = new(scheme);
              entry.ImportSet = this;
              entry.ReadXml(reader);
              entries.Add(entry);
            }

            if (reader.Name == "SqlCommand")
            {
              var cmd = new ADIF_SqlCommand();
              cmd.ReadXml(reader);
              AddCommand(cmd);
            }

            break;
          // The first end tag met here is taken as this set's end tag. This holds only if each
          // child's ReadXml leaves the reader on that child's own end tag.
          case XmlNodeType.EndElement:
            return;
        }
      }
    }


    /// <summary>
    /// Writes the xml.
    /// </summary>
    /// <param name="writer">The writer.</param>
    public override void WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartElement(XMLTAG);
      WriteXmlAttributes(writer);

      // Attribute names match the ones ReadXml looks for, so a write followed by a read restores
      // the same settings.
      writer.WriteAttributeString("Comments", comments);
      writer.WriteAttributeString("IsActive", XmlConvert.ToString(bActive));
      //External DB connection string
      writer.WriteAttributeString("ConnectionString", connectionString);
      writer.WriteAttributeString("UserName", userName);
      writer.WriteAttributeString("Password", password);
      writer.WriteAttributeString("AuthenticationMode", authenticationMode);


      // Commands are written before entries; ReadXml accepts the two kinds in any order.
      for (int i = 0; i < SqlCommands.Count; i++)
      {
        commands[i].WriteXml(writer);
      }

      for (int i = 0; i < entries.Count; i++)
      {
        entries[i].WriteXml(writer);
      }

      writer.WriteEndElement();
    }

    #region UploadData for LDAP

    /// <summary>
    /// Maps special characters of the search filter to the Hex codes for ADIF import filters,
    /// the code is used for importing data from LDAP/Active Directory as well as OpenLDAP
    /// Process any special characters in the search filter. 
    /// Specify at http://msdn.microsoft.com/en-gb/library/windows/desktop/aa746475
    /// and recommended at https://msdn.microsoft.com/en-us/library/windows/desktop/aa746524.aspx
    /// and escaping in .NET described at https://msdn.microsoft.com/en-us/library/system.directoryservices.directoryentry.usepropertycache.aspx
    /// and http://msdn.microsoft.com/en-GB/library/System.DirectoryServices.Directorysearcher.filter.aspx
    /// </summary>
    protected virtual string ReplaceSpecialCharacters(string aSearchFilter)
    {
      // Escapes value characters in an LDAP filter using \xx hex codes but keeps '&' and '|' as
      // operators right after '('. For example, "(&(cn=a&b))" becomes "(&(cn=a\26b))": the first
      // '&' follows '(' and is kept, while the second follows 'a' and is escaped. The string is
      // rebuilt by concatenation, one character at a time.
      string aSearchFilter2 = "";
      // True just after '(' and across any following whitespace; it is cleared by the next other
      // character.
      bool canEscape = false;
      for (int i = 0; i < aSearchFilter.Length; i++)
      {
        char x = aSearchFilter[i];
        switch (x)
        {
          case '&':
            if (canEscape)
            {
              canEscape = false;
              aSearchFilter2 = aSearchFilter2 + x;
            }
            else
              aSearchFilter2 = aSearchFilter2 + "\\26";
            continue;
          case '|':
            if (canEscape)
            {
              canEscape = false;
              aSearchFilter2 = aSearchFilter2 + x;
            }
            else
              aSearchFilter2 = aSearchFilter2 + "\\7c";
            continue;
          // '!' is always copied unchanged, whatever the flag says, and it clears the flag.
          case '!':
            if (canEscape)
            {
              canEscape = false;
              aSearchFilter2 = aSearchFilter2 + x;               
            }
            else
              aSearchFilter2 = aSearchFilter2 + x;
            continue;

          // '>', '<', '~', '/' and '\' are escaped wherever they appear, including inside
          // comparison operators; for example, "(x>=5)" becomes "(x\3e=5)".
          case '>':
            canEscape = false;
            aSearchFilter2 = aSearchFilter2 + "\\3e";
            continue;
          case '<':
            canEscape = false;
            aSearchFilter2 = aSearchFilter2 + "\\3c";
            continue;
          case '~':
            canEscape = false;
            aSearchFilter2 = aSearchFilter2 + "\\7e";
            continue;
          case '/':
            canEscape = false;
            aSearchFilter2 = aSearchFilter2 + "\\2f";
            continue;
          case '\\':
            canEscape = false;
            aSearchFilter2 = aSearchFilter2 + "\\5c";
            continue;
          // Opening parentheses are kept and allow an operator to follow. Closing parentheses,
          // '=', '*' and letters fall through and are copied unchanged.
          case '(':
            canEscape = true;
            aSearchFilter2 = aSearchFilter2 + x;               
            continue;
        }

        // Tab, CR, LF and space keep the flag, so "( &" still treats '&' as an operator; every
        // other character clears it.
        if (x != '\t' && x != '\r' && x != '\n' && x != ' ')
        {
          if (x != '\t')   //Move escaped back to normal... 
              canEscape = false;
        }

          aSearchFilter2 = aSearchFilter2 + x;

      }
      return aSearchFilter2;

    }


    public void UploadTables(AlfaModelSource aMS)
    {
      // With no connection string configured, the set uploads nothing and raises no error.
      if (string.IsNullOrEmpty(connectionString))
        return;

      AlfaModelSource MS = scheme.Owner.Cntx.ModelSource;
      // The server-variable and parameter substitutions go into ConnStrToApply, which is used only
      // in the debug message; the connector, OpenConnection and GetLDAPSearchOptions use the raw
      // connectionString.
      string ConnStrToApply = MS.ApplyServerVarsTo(connectionString, false);
      ConnStrToApply = scheme.Owner.GetParametrizedSql(ConnStrToApply);

      string message = String.Format(Tr.Translate("Connect to Active Directory using connection string {0} and authentication mode {1}"), ConnStrToApply, authenticationMode);
      scheme.Owner.DebugProcess(this, message, null);
      // Credentials may contain server variables, which are substituted here and passed on to
      // UploadEntryData.
      string sLDAPUserNameApplied = MS.ApplyServerVarsTo(userName, false);
      string sLDAPPasswordApplied = MS.ApplyServerVarsTo(password, false);
      try
      {
        bool bSSLMode = GetAuthTypeFromString(authenticationMode);
        _anNovelLDAPCon = new AlfaNovelLDAPConnector(bSSLMode, connectionString);
        // Wait blocks until the asynchronous open finishes; a failure surfaces as an exception,
        // and the finally block still runs.
        _anNovelLDAPCon.OpenConnection(connectionString, sLDAPUserNameApplied, sLDAPPasswordApplied).Wait();

        message = Tr.Translate("Connect to Active Directory completed.");
        scheme.Owner.DebugProcess(this, message, null);

        int j = 0;
        ADIF_ImportEntry anEntry = null;
        ADIF_SqlCommand aCmd = null;
        ADIF_SqlCommandArray acmdsearchAll = null;
        for (int i = 0; i < entries.Count; i++)
        {
          anEntry = entries[i];
          // Entries that are switched off at runtime, or that have no temp table to fill, are
          // skipped.
          if (!anEntry.IsRuntimeActive || string.IsNullOrEmpty(anEntry.TempDBTable))
            continue;

          // Only commands of type DMLStatement in the "DataUpload" group run; each one is a
          // separate search and upload into the same temp table.
          acmdsearchAll = anEntry.SqlCommands.GetByType("DataUpload", ADIF_SqlCommandType.DMLStatement);

          for (j = 0; j < acmdsearchAll.Count; j++)
          {
             aCmd = acmdsearchAll[j];
              UploadEntryData(anEntry, aCmd, sLDAPUserNameApplied, sLDAPPasswordApplied);
          }
        } //end loop entries
      }
      finally
      {
        // Runs after every entry is processed, and also when an upload throws.
        _anNovelLDAPCon.CloseConnection();
      }
    }

    SearchOptions GetLDAPSearchOptions(ADIF_ImportEntry anEntry, ADIF_SqlCommand aCmd)
    {
      string basePath = string.Empty;     
      string sMsg = string.Empty;
      AlfaStrArray ad_attributes = new();      
      // The entry's Column values are the LDAP attribute names to request; attributes with no
      // Column are not requested.
      for (int j = 0; j < anEntry.Attributes.Count; j++)
      {
        if (!String.IsNullOrEmpty(anEntry.Attributes[j].Column))
          ad_attributes.Add(anEntry.Attributes[j].Column);
      }

      // A null return tells UploadEntryData to stop without uploading anything for this command.
      if (ad_attributes.Count == 0)
      {
        sMsg = string.Format(Tr.Translate("Active directory entry {0} has no import attributes defined."), anEntry.Name);

        scheme.Owner.DebugProcess(aCmd, sMsg);
        return null;
      }

      string[] attributes = ad_attributes.ToCommaString().Split(',');

      // The command text for the current database driver serves as the LDAP filter. When it is
      // empty, "(objectClass=*)" is used, which matches every object under the base path.
      string aQuery = aCmd.GetDriverSpecificText(scheme.Owner.Database.DriverType).Trim();
      if (!string.IsNullOrEmpty(aQuery))
      {
        aQuery = scheme.Owner.GetParametrizedSql(aQuery);
        // Parameters are substituted before escaping, so characters in substituted values are
        // escaped too.
        aQuery = ReplaceSpecialCharacters(aQuery);
      }else
        aQuery = "(objectClass=*)";
      sMsg = Tr.Translate("Upload data search query");

      sMsg += " " + aQuery + ")";

      scheme.Owner.DebugProcess(aCmd, sMsg);


      try
      {
        // The search base is the path part of the connection URL with its slashes trimmed. If the
        // URL cannot be parsed, the error is logged and the base stays empty.
        var uri = new Uri(connectionString);
        var path = uri.AbsolutePath;
        if (!string.IsNullOrWhiteSpace(path))
        {
          basePath = path.Trim('/');
        }

      }
      catch (Exception)
      {
        sMsg = String.Format(Tr.Translate("Unable to process LDAP url.")); ;

        scheme.Owner.DebugProcess(aCmd, sMsg);
      }
      var searchConstraints = new LdapSearchConstraints
      {
        MaxResults = 0//				// 0 = no limit (default: 1000)
      };

      // ScopeSub searches the base object and its whole subtree.
      return new SearchOptions(basePath, LdapConnection.ScopeSub, aQuery, attributes,false, searchConstraints);
    }


    private void UploadEntryData(ADIF_ImportEntry anEntry, ADIF_SqlCommand aCmd, string sLDAPUserName, string sLDAPPassword)
    {
      // An inactive command returns before any transaction or writer is created.
      if (!aCmd.IsActive)
        return;

      string message = String.Format(Tr.Translate("Upload data to {0} using filter {1}"), anEntry.TempDBTable, aCmd.Name);

      scheme.Owner.DebugProcess(aCmd, message);
      int counter = 0;
      int totalcounter = 0;


      bool bulkProcessing = scheme.DbBulkProccessing;

      AlfaDbWriter writer = null;


      bool isCommitted = false;
      // The transaction starts before the try block, so the finally block always ends it. Early
      // returns inside the try leave isCommitted false.
      scheme.Owner.Database.StartTransactionInternal();
      try
      {
        SearchOptions searchOptions = GetLDAPSearchOptions(anEntry, aCmd);
        if (searchOptions == null)
          return;
        // Result blocks until the paged search completes. A null task or a null result both lead
        // to the early return below.
        var results = _anNovelLDAPCon.SearchLDAPPagingAsync(searchOptions)?.Result;

        message = String.Format(Tr.Translate("Search filter {0} resulted in {1} records "), searchOptions.Filter, results?.Count);

        scheme.Owner.DebugProcess(aCmd, message);

        if (results == null || results.Count == 0)
          return;
        writer = scheme.Owner.Database.CreateWriter(DbWriteOperation.Insert);
        writer.Open(anEntry.TempDBTable);

        //Mapping attributes to Table columns
        for (int a = 0; a < anEntry.Attributes.Count; a++)
        {
          // The column index and type are stored on the shared attribute objects, and the loop
          // below uses them to skip attributes with no matching column (index -1).
          ADIF_Attribute attr = anEntry.Attributes[a];

          if (!string.IsNullOrEmpty(attr.DBColumn))
          {
            attr.DBFieldIndex = writer.GetFieldIndex(attr.DBColumn);
            if (attr.DBFieldIndex != -1)
              attr.DBFieldType = writer.GetFieldType(attr.DBFieldIndex);
          }
        }
        // A row is added only when the first usable value of an entry arrives. Entries that yield
        // no usable value produce no row, and bCanAdd is reset for each entry.
        foreach (LdapEntry entry in results)
        {
          var sAttributes = entry.GetAttributeSet();
          var bCanAdd = true;

          foreach (LdapAttribute attribute in sAttributes)
          {
            var attrib_name = attribute.Name;
            string attrib_data = attribute.StringValue;

            if (string.IsNullOrWhiteSpace(attrib_data))
              continue;

            ADIF_Attribute attr = anEntry.FindAttributeByImportColumn(attrib_name);
            if (attr == null || attr.DBFieldIndex == -1 || attr.DBFieldType == null)
              continue;

            // Only String and Date attributes are written; attributes of any other DataType are
            // read but ignored.
            switch (attr.DataType)
            {
              case ADIF_DataType.String:
                string stringvalue = ReadLDAPValue(attribute, anEntry.DateFormat);
                if (string.IsNullOrEmpty(stringvalue))
                  continue;
                if (bCanAdd)

                {
                  bCanAdd = false;
                  writer.AddRecord();
                  counter++;
                  totalcounter++;
                }
                anEntry.WriteDataField(attr, writer, stringvalue);
                break;
              case ADIF_DataType.Date:
                DateTime? dt = ReadLDAPValueAsDate(attribute, anEntry.DateFormat);

                if (dt != null && dt != DateTime.MinValue)
                {
                  if (bCanAdd)

                  {
                    bCanAdd = false;
                    writer.AddRecord();
                    counter++;
                    totalcounter++;
                  }
                  anEntry.WriteDataField(attr, writer, dt);
                }

                break;
            }
          }
          // counter rises at most once per entry and is checked after each entry, so it cannot
          // step past MAX_CHUNK. Each full chunk is flushed in bulk or row by row, as the scheme's
          // DbBulkProccessing setting decides.
          if (counter == MAX_CHUNK)
          {
            counter = 0;
            if (bulkProcessing)
              writer.ApplyBulk();
            else
              writer.ApplyChanges();
          }
        }

        // Flushes the last partial chunk; with 0 rows pending, nothing is applied.
        if (counter > 0)
        {
          counter = 0;
          if (bulkProcessing)
            writer.ApplyBulk();
          else
            writer.ApplyChanges();
        }

        // Reached only after every chunk was applied without an exception.
        isCommitted = true;
      }
      finally
      {
        if (writer != null)
          writer.Close();

        // Ends the transaction with the commit flag, after the writer is closed.
        scheme.Owner.Database.EndTransactionInternal(isCommitted);
      }


      message = String.Format(Tr.Translate("Data have been uploaded to {0}. {1} records."), anEntry.TempDBTable, totalcounter);

      scheme.Owner.DebugProcess(aCmd, message);

      // Reached only after a successful upload of at least one search result; early returns and
      // exceptions skip the indexes.
      scheme.Owner.CreateTableIndexes(anEntry);
    }


    /// <summary>
    /// Reads the value of an LDAP attribute as text
    /// </summary>
    private string ReadLDAPValue(LdapAttribute attribute, string adifDateFormat)
    {

      string result = "";

      // The branch is chosen by the runtime type name of StringValue. Values in any branch not
      // listed give an empty string.
      var type = attribute.StringValue.GetType().Name;
      switch (type)
      {
        case "String":
          // Trailing whitespace is removed before the value is written.
          string stringValue = attribute.StringValue.TrimEnd();
          if (result != "") result = result + "\r\n";
          result = result + stringValue;
          break;
        case "Byte[]":
          byte[] value = attribute.ByteValue;
          try
          {
            using (MemoryStream ms = new MemoryStream(value))
            {
              using (StreamReader reader = new StreamReader(ms))
              {
                string bytevalue = reader.ReadToEnd();
                if (result != "")
                  result = result + "\r\n";
                result = result + bytevalue;
              }
            }
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.ADIF, ex.Message, ex);
          }
          break;
        case "DateTime":
          result = result + attribute.StringValue;
          break;
        case "Int64":
          DateTime? rdate = null;
          try
          {
            long fileResult;

            if (long.TryParse(attribute.StringValue, out fileResult))
            {

              // The number is read as a Windows file time. Results at or below
              // SqlDateTime.MinValue count as empty; for example, 0 maps to the year 1601, which
              // is before 1753, so it gives "".
              rdate = DateTime.FromFileTimeUtc(fileResult);

              if (rdate <= (DateTime)SqlDateTime.MinValue)
                result = result ?? String.Empty;

              else
                result = result + rdate.ToString();
            }
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.ADIF, ex.Message, ex);
          }

          if (rdate == null)
            result = result ?? String.Empty;

          break;
      }

      return result;
    }
    /// <summary>
    /// Reads the value of an LDAP attribute as a date
    /// </summary>
    private DateTime? ReadLDAPValueAsDate(LdapAttribute attribute, string sDateTimeFormat)
    {

      DateTime? result = null;

      // Returns null when no parse gives a date after SqlDateTime.MinValue. Parse exceptions are
      // logged, and the result keeps whatever was set before the exception.
      var type = attribute.StringValue.GetType().Name;
      switch (type)
      {
        case "DateTime":

          if (DateTime.TryParse(attribute.StringValue, out DateTime dateVal))
          {
            result = dateVal;
            if (dateVal <= (DateTime)SqlDateTime.MinValue)

              result = null;
          }
          break;
        default:
          try
          {
            long fileResult;

            // The parses are tried in a fixed order: a numeric file time first, then the entry's
            // configured format, then LDAP generalized time. A later parse runs only if the
            // earlier ones left the result null.
            if (long.TryParse(attribute.StringValue, out fileResult))
            {

              result = DateTime.FromFileTimeUtc(fileResult);

              if (result <= (DateTime)SqlDateTime.MinValue)

                result = null;
            }

            //yyyyMMddHHmmss.0Z     "20190717190533.0Z"

            if (result == null && DateTime.TryParseExact(attribute.StringValue, sDateTimeFormat, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out DateTime fileUniResult))
                result = fileUniResult;

            // With a null format provider, the current culture is used; AdjustToUniversal converts
            // the parsed time to UTC.
            if (result == null && DateTime.TryParseExact(attribute.StringValue, "yyyyMMddHHmmss.0Z", null, System.Globalization.DateTimeStyles.AdjustToUniversal, out DateTime genFormat))
                    result = genFormat;
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.ADIF, ex.Message, ex);
          }


          break;
      }

      return result;
    }

    #endregion UploadData for LDAP
  }
  //End of ADIF_ADImportSet
}
