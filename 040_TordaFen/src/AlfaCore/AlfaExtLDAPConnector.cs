/*
 * Connects the application to LDAP directories to sign users in and to keep their local Person
 * records in step with the directory. Open tries the connection that last succeeded for the source
 * and then the others, and leaves a version-specific handler in _currHandler; every search and
 * bind goes through that handler. AuthenticateUser finds the user's DN with the service connection
 * and, when a password check is asked for, binds again as that DN. ActualizeUser reads the user's
 * mapped attributes, then finds or creates the Person instance and rewrites its relation rows.
 * currExtObject must hold the Person mapping before GetDataSet, GetUserNameWhereStatement or
 * UpdateExternalRelations run, and Close releases the handler's connection.
 */
using System;
using System.IO;
using System.Data.Common;
using System.Transactions;
using System.Xml.Schema;
using System.Xml.Serialization;

using QuanoLix;
using System.DirectoryServices;
using System.Text;
using AlfaCore.Authentication;
using System.Collections.Generic;
using System.Linq;

namespace AlfaCore
{
  public class AlfaExtLDAPConnector : AlfaExternalSourceConnector
  {
    /// <summary>
    /// Selects the handler that OpenConnection builds: V3 and V2 each get a dedicated class, and NA
    /// falls through to AlfaNovelLDAPConnector.
    /// </summary>
    public enum ProtocolVersions
    {
      V2 = 0,
      V3,
      NA
    }


    /// <summary>
    /// Set by OpenConnection and reset to null when an open fails, so the query methods return null
    /// instead of using a handler that never connected.
    /// </summary>
    private LDAPConnectionHandlerBase _currHandler = null;

    public LDAPConnectionHandlerBase CurrentHandler => _currHandler;

    /// Required for escaping LDAP Filter special characters.
    /// Source: https://ldap.com/ldap-filters/
    /// Each of these characters must be escaped if it is to be interpreted as a regular ASCII character rather than an LDAP directive.
    static char[] ldapFilterEscapeSequence = { '\\', '(', ')', '\0', '/' };
    /// <summary>
    /// Matches ldapFilterEscapeSequence index by index. The backslash comes first, so the
    /// backslashes that later replacements add are not escaped a second time.
    /// </summary>
    static string[] ldapFilterEscapeSequenceCharacter = { @"\5c", "\\28", "\\29", "\\00", "\\2f" };

    /// <summary>
    /// Contract each protocol handler fulfils. The connector calls OpenConnection before any search
    /// and CloseConnection from Close.
    /// </summary>
    public abstract class LDAPConnectionHandlerBase
    {
      public abstract ProtocolVersions Version { get; }

      public abstract void OpenConnection(string userName, string password);
      public abstract void CloseConnection();
      public abstract string Path { get; }

      public abstract AlfaDataSet GetDataSet(string aClassName, string aCondition);
      public abstract AlfaDataSet GetDataSetAll(string aClassName, string aCondition);

      public abstract AlfaDataSet GetDataSet(string aClassName, string baseDN, string aCondition, AlfaStrArray anAttrs);
      public abstract AlfaDataSet GetDataSet(string aClassName, string aCondition, AlfaStrArray anAttrs);

      public abstract string GetDistinguishedName(string aSearchFilter, AlfaStrArray anAttrs);

      public abstract void GetRelationsByQuery(AlfaDataSet ds, string aSearchFilter, AlfaStrArray relDNs);
      public abstract void GetRelationsByAttribute(AlfaDataSet ds, string aSearchFilter, string extAttr, AlfaStrArray relDNs);

      /// <summary>
      /// Resolves the Person class from the connector's model source once, so derived handlers can
      /// use it without looking it up again.
      /// </summary>
      public LDAPConnectionHandlerBase(AlfaExtLDAPConnector connector, AlfaExternalSourceConnection connDef)
      {
        _connector = connector;
        _connDef = connDef;
        _personClass = connector.ModelSource.FindClassByName("Person");
      }

      /// <summary>
      /// Leaves the connector, connection definition and Person class null, so a handler built this
      /// way cannot use them.
      /// </summary>
      public LDAPConnectionHandlerBase()
      {
      }

      protected AlfaExtLDAPConnector _connector;
      protected AlfaExternalSourceConnection _connDef;

      protected AlfaClass _personClass;

      public abstract string GetDirectoryAttributeValue(object anDirectoryAttr, string sUseDelimiter);
    }

    /// <summary>
    /// Escapes filter metacharacters but leaves '*' alone, so wildcards keep working. For example
    /// "cn=a(b)" becomes "cn=a\28b\29". Null or empty input is returned unchanged.
    /// </summary>
    public static string ConvertStringForLDAPFilter(string userInput)
    {
      if (string.IsNullOrEmpty(userInput))
      {
        return userInput;
      }

      String convertedString = (string)userInput.Clone();
      for (int i = 0; i < ldapFilterEscapeSequence.Length; i++)
      {
        // Skips the Replace call when the character does not occur in the string.
        if (convertedString.IndexOf(ldapFilterEscapeSequence[i]) != -1)
        {
          convertedString = convertedString.Replace(
            new String(ldapFilterEscapeSequence[i], 1), ldapFilterEscapeSequenceCharacter[i]);
        }
      }
      return convertedString;
    }

    /// <summary>
    /// Replaces the special characters in input search stirng with the RFC 2254 compliant string.
    /// </summary>
    /// <param name="aSearchFilter">The input search filter.</param>
    /// <returns></returns>
    public virtual string ReplaceSpecialCharacters(string aSearchFilter)
    {
      string sRetValue = "";
      // True right after '('. Whitespace leaves it set, and any other character clears it.
      bool bIsParanthesisConstraintFound = false;

      for (int i = 0; i < aSearchFilter.Length; i++)
      {
        char c = aSearchFilter[i];

        switch (c)
        {
          case '*':
            #region [ * ]
            // Only the second and later stars of a run are escaped. For example "a**" gives
            // "a*\2a", so one wildcard survives.
            if (i > 0)
            {
              if (aSearchFilter[i - 1].Equals('*'))
              {
                sRetValue += "\\2a";
                continue;
              }
            }

            sRetValue += c.ToString();

            continue;
          #endregion
          case '&':
            #region [ & ]

            if (bIsParanthesisConstraintFound)
            {
              bIsParanthesisConstraintFound = false;
              sRetValue += c.ToString();
              continue;
            }

            sRetValue += "\\26";
            continue;
          #endregion
          case '|':
            #region [ | ]

            if (bIsParanthesisConstraintFound)
            {
              bIsParanthesisConstraintFound = false;
              sRetValue += c.ToString();
              continue;
            }

            sRetValue += "\\7c";
            continue;
          #endregion
          // '!' is copied as it is in both branches. Only the flag differs.
          case '!':
            #region [ ! ]

            if (bIsParanthesisConstraintFound)
            {
              bIsParanthesisConstraintFound = false;
              sRetValue += c.ToString();
              continue;
            }

            sRetValue += c.ToString();
            continue;
          #endregion
          // These characters are always escaped, whatever comes before them. So ">=" becomes
          // "\3e=" and "\" becomes "\5c".
          case '>':
            #region [ > ]

            bIsParanthesisConstraintFound = false;
            sRetValue += "\\3e";
            continue;
          #endregion
          case '<':
            #region [ < ]

            bIsParanthesisConstraintFound = false;
            sRetValue += "\\3c";
            continue;
          #endregion
          case '~':
            #region [ ~ ]

            bIsParanthesisConstraintFound = false;
            sRetValue += "\\7e";
            continue;
          #endregion
          case '/':
            #region [ / ]

            bIsParanthesisConstraintFound = false;
            sRetValue += "\\2f";
            continue;
          #endregion
          case '\\':
            #region [ \ ]

            bIsParanthesisConstraintFound = false;
            sRetValue += "\\5c";
            continue;
          #endregion
          case '(':
            bIsParanthesisConstraintFound = true;
            sRetValue += c.ToString();
            continue;
        }

        // Characters that no case above handles are copied unchanged. Whitespace keeps the flag
        // from a preceding '(' so "( &" still counts as an operator.
        switch (c)
        {
          case '\t':
          case '\n':
          case '\r':
          case ' ':
            break;
          default:
            bIsParanthesisConstraintFound = false;
            break;
        }
        sRetValue += c.ToString();
      }
      return sRetValue;
    }
    public AlfaExtLDAPConnector()
    {
    }

    /// <summary>
    /// Tries the remembered connection first. On any failure it walks all configured connections in
    /// order and stops at the first that opens. Each error message is added to one text, which is
    /// thrown if nothing opens. That text is empty if the source has no connections at all.
    /// </summary>
    public override void Open()
    {
      AlfaExternalSourceConnection lastSucceedItem = AlfaExternalSourceManager.GetLastSucceedConnection(source.SourceID);
      string lastSucceedConnectionGUID = "";

      string error = "";
      bool bOpenIsOK = false;
      if (lastSucceedItem != null)
      {

        try
        {
          lastSucceedConnectionGUID = lastSucceedItem.GUID;
          // Open the LDAP connection.
          OpenConnection(lastSucceedItem, "", "");

          // Store this data source in bDisposeAfterQuery
          bDisposeAfterQuery = lastSucceedItem.DisposeAfterQuery;
          CaseSensitive = lastSucceedItem.CaseSensitive;

          bOpenIsOK = true;
        }
        catch (Exception e)
        {
          // No success.
          error += e.Message;
          // Forgets the failed connection at once, so later calls do not try it first again.
          AlfaExternalSourceManager.RemoveLastSucceedConnection(source.SourceID);
        }
      }

      // Open other connections than the last scucceeded one.
      if (!bOpenIsOK)
      {
        int num = source.Connections.Count;
        for (int i = 0; i < num; ++i)
        {
          try
          {
            lastSucceedItem = source.Connections[i];
            // Skips the connection that already failed above, matched by GUID. With no remembered
            // connection the GUID stays empty and every connection is tried.
            if (!string.IsNullOrEmpty(lastSucceedConnectionGUID) && lastSucceedItem.GUID.Equals(lastSucceedConnectionGUID))
            {
              continue;
            }
            OpenConnection(lastSucceedItem, "", "");

            // Store this data source in bDisposeAfterQuery
            bDisposeAfterQuery = lastSucceedItem.DisposeAfterQuery;
            bCaseSensitive = lastSucceedItem.CaseSensitive;

            bOpenIsOK = true;
          }
          catch (Exception e)
          {
            // No success.
            error += $"LDAP Connection {i + 1}: {e.Message}";
            continue;
          }
          // Reached only after a successful open, so the loop stops at the first working
          // connection.
          break;
        }
      }

      if (bOpenIsOK)
      {
        // Records the winning connection. AuthenticateUser and ActualizeUser read it back right
        // after calling Open.
        AlfaExternalSourceManager.SetLastSucceedConnection(source.SourceID, lastSucceedItem);

      }
      else
      {
        AlfaExternalSourceManager.RemoveLastSucceedConnection(source.SourceID);
        throw new AlfaCoreException(error);
      }
    }

    public override void Open(AlfaExternalSourceConnection aConn)
    {
      OpenConnection(aConn, "", "");
    }

    /// <summary>
    /// Builds a fresh handler for V2 or V3. For any other version it reuses the current handler if
    /// one exists, and otherwise creates an AlfaNovelLDAPConnector. An empty login and password are
    /// passed through for the service bind, while AuthenticateUser passes the user's DN and
    /// password to bind as that user.
    /// </summary>
    private void OpenConnection(AlfaExternalSourceConnection aConn, string aLoginName, string aPassword)
    {
      try
      {
        if (aConn.ProtocolVersion == ProtocolVersions.V3)
        {
          _currHandler = null;
          _currHandler = new LDAPConnector_V3(this, aConn);
        }
        else if (aConn.ProtocolVersion == ProtocolVersions.V2)
        {
          _currHandler = null;
          _currHandler = new LDAPConnector_V2(this, aConn);
        }
        else if(_currHandler == null)
        {
          _currHandler = new AlfaNovelLDAPConnector(this, aConn);
        }

        LogHelper.WriteDebug(LogSubjects.General, $"Opening LDAP Connection {aConn.ConnectionString}");
        _currHandler.OpenConnection(aLoginName, aPassword);
      }
      catch (Exception e1)
      {
        LogHelper.WriteError(LogSubjects.General, $"LDAP Connection failed: {aConn.ConnectionString}", e1);
        // Clears the handler so that GetDataSet and GetDataSetAll return null after a failed open.
        // The exception still goes to the caller.
        _currHandler = null;
        throw;
      }
    }

    public static bool ParseConnectionString(string aConnString, ref string server, ref int port, out string baseDN)
    {
      try
      {
        string strConn = aConnString;
        if (strConn.Length > 7)
        {
          strConn = strConn.Remove(0, 7);
        }
        server = strConn.Substring(0, strConn.IndexOf(':'));
        strConn = strConn.Remove(0, strConn.IndexOf(':') + 1);
        string strPort = strConn.Substring(0, strConn.IndexOf('/'));
        port = Int32.Parse(strPort);
        strConn = strConn.Remove(0, strConn.IndexOf('/') + 1);
        baseDN = strConn;

        return true;
      }
      catch (Exception e)
      {
        LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
        baseDN = "";

        return false;
      }
    }

    /// <summary>
    /// Builds a single equality filter in which SQL-style '%' wildcards become LDAP '*'. An empty
    /// mask matches any value, so ("cn","Jo%") gives "(cn=Jo*)" and ("cn","") gives "(cn=*)". The
    /// mask is not escaped here.
    /// </summary>
    public override string GetConditionStatement(string aPropName, string aSearchMask)
    {
      if (aSearchMask == "")
      {
        aSearchMask = "*";
      }
      else
      {
        aSearchMask = aSearchMask.Replace("%", "*");
      }
      return "(" + aPropName + "=" + aSearchMask + ")";
    }

    /// <summary>
    /// Pairs names and masks by index and ignores names that have no mask.
    /// ({"cn","sn"},{"a","b"},true) gives "(|(cn=a)(sn=b))". With no pairs it returns an empty
    /// string, not "(|)".
    /// </summary>
    public override string GetConditionStatement(AlfaStrArray aPropNames, AlfaStrArray aSearchMasks, bool bOR)
    {
      string result = "";
      for (int i = 0; i < aPropNames.Count; ++i)
      {
        if (i < aSearchMasks.Count)
        {
          string condStmt = GetConditionStatement(aPropNames[i], aSearchMasks[i]);
          if (!string.IsNullOrWhiteSpace(condStmt))
          {
            result += condStmt;
          }
        }
      }
      if (result == "")
      {
        return result;
      }
      if (bOR)
      {
        return "(|" + result + ")";
      }
      else
      {
        return "(&" + result + ")";
      }

    }

    /// <summary>
    /// Returns a single statement unchanged. Otherwise it wraps the text from ToString("") in an OR
    /// or an AND, and returns an empty string when that text is empty.
    /// </summary>
    public override string GetConditionStatement(AlfaStrArray aStatements, bool bOR)
    {
      if (aStatements.Count == 1)
      {
        return aStatements[0];
      }

      string result = aStatements.ToString("");
      if (result == "")
      {
        return "";
      }
      if (aStatements.Count == 1)
      {
        return result;
      }
      if (bOR)
      {
        return "(|" + result + ")";
      }
      else
      {
        return "(&" + result + ")";
      }
    }

    /// <summary>
    /// Returns null when no Person or other mapping is current, when the mapping has no attributes,
    /// or when no handler is open. Callers must allow for null.
    /// </summary>
    public override AlfaDataSet GetDataSet(string aClassName, string aCondition)
    {
      if (currExtObject == null)
      {
        return null;
      }
      if (currExtObject.Attributes.Count == 0)
      {
        return null;
      }
      if (_currHandler == null)
      {
        return null;
      }

      return _currHandler.GetDataSet(aClassName, aCondition);
    }

    /// <summary>
    /// Same guards as GetDataSet, then the handler's GetDataSetAll.
    /// </summary>
    public AlfaDataSet GetDataSetAll(string aClassName, string aCondition)
    {
      if (currExtObject == null)
      {
        return null;
      }
      if (currExtObject.Attributes.Count == 0)
      {
        return null;
      }
      if (_currHandler == null)
      {
        return null;
      }

      return _currHandler.GetDataSetAll(aClassName, aCondition);
    }

    /// <summary>
    /// Builds the object-class part of the search from the current mapping. For example
    /// ExternalName "person,user" gives "(|(objectclass=person)(objectclass=user))", and a single
    /// class gets no OR wrapper. The mapping's own condition and then the caller's condition are
    /// each ANDed in front.
    /// </summary>
    public string GetExternalObjectSearchFilter(string anAdditionalCondition)
    {
      string sSearchFilter = "";
      if (currExtObject.ExternalName != "")
      {
        AlfaStrArray classObjectName = new AlfaStrArray(currExtObject.ExternalName, ',');

        classObjectName.RemoveAllEmptyLines();
        for (int nI = 0; nI < classObjectName.Count; nI++)
        {
          sSearchFilter = sSearchFilter + "(objectclass=" + classObjectName[nI] + ")";
        }

        if (classObjectName.Count > 1)
        {
          sSearchFilter = "(|" + sSearchFilter + ")";
        }
      }
      else
      {
        sSearchFilter = "(objectclass=*)";
      }

      if (currExtObject.AdditionalCondition != "")
      {
        sSearchFilter = "(&" + currExtObject.AdditionalCondition + sSearchFilter + ")";
      }

      if (anAdditionalCondition != "")
      {
        sSearchFilter = "(&" + anAdditionalCondition + sSearchFilter + ")";
      }
      return sSearchFilter;
    }

    /// <summary>
    /// Closes the handler's connection but keeps the handler object, so OpenConnection can reuse it
    /// for the NA version.
    /// </summary>
    public override void Close()
    {
      if (_currHandler != null)
      {
        _currHandler.CloseConnection();
      }
    }

    /// <summary>
    /// Gives an empty name unless SourceSec is positive, so messages then read "  external source
    /// access: ...".
    /// </summary>
    private string GetTmpSourceName(AlfaExternalSource source)
    {
      string name = "";

      if (source != null)
        if (source.SourceSec > 0)
        {
          name += "'External source " + source.SourceSec.ToString() + " '";
        }
      return name;
    }

    /// <summary>
    /// Always throws. Callers rely on this to end the method, for example before reading a lookup
    /// result that is null.
    /// </summary>
    public void ThrowNewSystemException(string anError)
    {
      if (source != null)
      {
        throw new AlfaSystemException(string.Format(Tr.Translate("{0} external source access: {1}"),
          GetTmpSourceName(source), anError));
      }
      else
      {
        throw new AlfaSystemException(string.Format(Tr.Translate("External source access: {0}"),
          anError));
      }
    }

    /// <summary>
    /// Always throws the generic login-failed error, so callers do not reveal whether the user name
    /// or the password was wrong.
    /// </summary>
    public void ThrowNewLoginException()
    {
      if (source != null)
      {
        throw new AlfaLoginException(AlfaError.AlfaDatabaseLoginFailed,
          string.Format(Tr.Translate("{0} external source access: {1}"),
          GetTmpSourceName(source), AlfaException.GetMessage(AlfaError.AlfaDatabaseLoginFailed)), "");
      }
      else
      {
        throw new AlfaLoginException(AlfaError.AlfaDatabaseLoginFailed,
          string.Format(Tr.Translate("External source access: {0}"),
          AlfaException.GetMessage(AlfaError.AlfaDatabaseLoginFailed)), "");
      }
    }
    /// <summary>
    /// Validates that Person is mapped and that USER_NAME is a mapped key attribute. It then
    /// searches the directory with the service connection for the user's DN. When IsCheckPassword
    /// is set it binds again as that DN with the given password, which proves the credentials. With
    /// ExternalSource actualization it may also replace anInfo.Username with the directory's value.
    /// </summary>
    public override void AuthenticateUser(AuthConfiguration authConfig, AlfaLoginInfo anInfo)
    {
      DateTime dtStart = DateTime.Now;
      LogHelper.WriteDebug(LogSubjects.Authentication, "LDAP.AuthenticateUser: '" + anInfo.Username + "'");
      currExtObject = source.Objects.FindFirstMapping("Person");
      if (currExtObject == null)
      {
        ThrowNewSystemException(Tr.Translate("Cannot find class mapping for the class Person."));
      }

      AlfaExternalAttribute userNameAttr = currExtObject.Attributes.FindByAlfaProp("USER_NAME");
      if (userNameAttr == null)
      {
        ThrowNewSystemException(Tr.Translate("Cannot find attribute mapping for the attribute USER_NAME."));
      }

      if (!userNameAttr.IsKey)
      {
        ThrowNewSystemException(Tr.Translate("The attribute USER_NAME is not defined as a class key."));
      }

      if (string.IsNullOrWhiteSpace(anInfo.Username))
      {
        ThrowNewLoginException();
      }

      // An empty or whitespace password is refused before any bind is tried.
      if (string.IsNullOrWhiteSpace(anInfo.Password))
      {
        ThrowNewLoginException();
      }

      AlfaStrArray attrList = new AlfaStrArray();
      // Both common DN attribute names are requested so the handler can read the DN from whichever
      // one the directory returns.
      attrList.Add("entrydn");
      attrList.Add("distinguishedname");

      string currUserName = anInfo.Username;

      // The typed user name is escaped, '*' included, so it matches only literally. The
      // object-class part then goes through ReplaceSpecialCharacters.
      string whereStatement = GetUserNameWhereStatement(EscapeLDAPFilterValue(currUserName));
      whereStatement = "(&" + whereStatement + ReplaceSpecialCharacters(GetExternalObjectSearchFilter("")) + ")";

      AlfaExternalSourceConnection ldapCoonector = null;

      string userDN = "";
      try
      {
        Open();
        // Open has just stored the connection that worked, so this returns the definition that the
        // password bind must reuse.
        ldapCoonector = AlfaExternalSourceManager.GetLastSucceedConnection(source.SourceID);
        if (ldapCoonector == null)
        {
          ThrowNewSystemException(Tr.Translate("Invalid connection"));
        }

        LogHelper.WriteDebug(LogSubjects.Authentication, $"LDAP.SearchUser: Filter '{whereStatement}' Attributes '{attrList.ToCommaString()}'");
        userDN = _currHandler.GetDistinguishedName(whereStatement, attrList);
        if (string.IsNullOrWhiteSpace(userDN))
        {
          ThrowNewSystemException(Tr.Translate("User DN is empty."));
        }
        LogHelper.WriteDebug(LogSubjects.Authentication, "LDAP.SearchUser: Found User DB '" + userDN + "'");
        // Remembered on the login info and read later by ActualizeUser to decide whether an
        // unknown user may be created.
        anInfo.IsSSOUser = currExtObject.CreateIfNotFound;
      }
      catch (Exception e)
      {
        Close();
        LogHelper.WriteDebug(LogSubjects.Authentication, "LDAP.SearchUser Error: '" + e.Message + "'");
        // Login and system errors keep their type. Any other error is rewrapped as a system error
        // with the same message.
        if (e is AlfaLoginException || e is AlfaSystemException)
        {
          throw;
        }
        ThrowNewSystemException(e.Message);
      }

      if (anInfo.IsCheckPassword == false)
      {
        Close();
      }

      if (anInfo.IsCheckPassword)
      {
        try
        {
          attrList = currExtObject.GetKeyExternalNames();
          string userDNCopy = userDN;
          // A fresh GUID serves as a placeholder that cannot already occur in the DN. Each
          // two-character "\\" pair becomes one backslash, every other lone backslash is dropped,
          // and the result is escaped. For example "cn=a\,b" becomes "cn=a,b", and "cn=a\\b"
          // becomes "cn=a\b" and then "cn=a\5cb".
          string guid = "<" + AlfaGuid.New().Replace("-", "") + ">";
          userDN = ConvertStringForLDAPFilter(userDNCopy.Replace(@"\\", guid).Replace(@"\", "").Replace(guid, @"\"));
          try
          {
            OpenConnection(ldapCoonector, userDN, anInfo.Password);
          }
          catch (Exception)
          {
            // Any bind failure is reported as a plain login failure.
            ThrowNewLoginException();
          }

          // Searches again with the user's own connection, using the DN as the base. No row means
          // the login fails.
          AlfaDataSet ds = _currHandler.GetDataSet("Person", userDN, whereStatement, attrList);
          if (ds == null || ds.Count == 0)
          {
            ThrowNewLoginException();
          }
          if (authConfig.ActualizationMode == ActualizationModes.ExternalSource)
          {
            string sUserName = ds.GetString(0, userNameAttr.ExternalName);
            AlfaStrArray strArr = new AlfaStrArray();
            // The attribute may hold several values. Only the first is kept and then trimmed with
            // ExtractUserIDFromDomain.
            strArr.SetFromText(sUserName);
            if(strArr.Count > 0)
            {
              sUserName = strArr[0];
            }
            ExtractUserIDFromDomain(userNameAttr, ref sUserName);
            anInfo.Username = sUserName;
          }
        }
        finally
        {
          Close();
        }
      }
      LogHelper.WriteDebug(LogSubjects.Authentication, $"LDAP.AuthenticateUser completed in '{DateTime.Now.Subtract(dtStart).TotalSeconds}' seconds.");
    }

    /// <summary>
    /// Looks up the user in the directory with all mapped attributes and matches the result to a
    /// local Person record, by USER_NAME or by the compound ID property. It creates a new Person
    /// with login details if none exists and SSO creation is allowed. Otherwise it updates the
    /// existing Person's external ID, source, compound IDs, mapped attributes and relations. The
    /// connection is always closed in finally.
    /// </summary>
    public override void ActualizeUser(AuthConfiguration authConfig, AlfaLoginInfo anInfo)
    {
      LogHelper.WriteDebug(LogSubjects.Authentication, "LDAP.ActualizeUser: '" + anInfo.Username + "'");

      if (modelSource.FindClassByName("Person") == null)
      {
        ThrowNewSystemException(Tr.Translate("Class 'Person' not found"));
      }
      currExtObject = source.Objects.FindFirstMapping("Person");
      if (currExtObject == null)
      {
        ThrowNewSystemException(Tr.Translate("Cannot find class mapping for the class Person."));
      }

      AlfaExternalAttribute userNameAttr = currExtObject.Attributes.FindByAlfaProp("USER_NAME");
      if (userNameAttr == null)
      {
        ThrowNewSystemException(Tr.Translate("Cannot find attribute mapping for the attribute USER_NAME."));
      }

      if (!userNameAttr.IsKey)
      {
        ThrowNewSystemException(Tr.Translate("The attribute USER_NAME is not defined as a class key."));
      }

      string sDomain = "";
      string currUserName = anInfo.Username;
      AlfaStrArray arrUserName = new AlfaStrArray(anInfo.Username, '\\');
      if (arrUserName.Count > 1)
      {
        sDomain = arrUserName[0];
        currUserName = arrUserName[1];
      }
      if (string.IsNullOrWhiteSpace(currUserName))
      {
        ThrowNewLoginException();
      }

      try
      {
        Open();

        AlfaStrArray attrList = currExtObject.GetMappingExternalNames();

        string whereStatement = GetUserNameWhereStatement(EscapeLDAPFilterValue(currUserName));
        whereStatement = "(&" + whereStatement + ReplaceSpecialCharacters(GetExternalObjectSearchFilter("")) + ")";

        AlfaExternalSourceConnection chosenConn = AlfaExternalSourceManager.GetLastSucceedConnection(source.SourceID);
        if(chosenConn == null)
        {
          ThrowNewSystemException(Tr.Translate("Invalid connection"));
        }

        LogHelper.WriteDebug(LogSubjects.Authentication, $"LDAP.SearchUser: Filter '{whereStatement}' Attributes '{attrList.ToCommaString()}'");
        AlfaDataSet ds = _currHandler.GetDataSet("Person", whereStatement, attrList);
        if (ds == null || ds.Count == 0)
        {
          ThrowNewLoginException();
        }
        // The handler stores each entry's DN in the row's Tag, and that DN becomes EXTERNAL_ID.
        string userDN = ds[0].Tag as string;
        currUserName = ds.GetString(0, userNameAttr.ExternalName);
        if (string.IsNullOrWhiteSpace(currUserName))
        {
          ThrowNewSystemException(Tr.Translate("No value is specified for the USER_NAME attribute."));
        }
        LogHelper.WriteDebug(LogSubjects.Authentication, "LDAP.SearchUser: Found User DB '" + userDN + "'");

        if (sDomain != "")
        {
          currUserName = anInfo.Username;
        }
        AlfaInstance humanInst;

        AlfaReference aRef = AlfaReference.Empty;
        string compoundIDProperty = authConfig.CompoundIDProperty;

        var lstUserNames = new AlfaStrArray();
        lstUserNames.SetFromText(currUserName);
        if (lstUserNames.Count == 0)
        {
          ThrowNewSystemException(Tr.Translate("The value of the USER_NAME attribute is empty."));
        }
        // Several key values can only be matched against a comma-separated compound property, so
        // that property is required.
        if (lstUserNames.Count > 1 && string.IsNullOrWhiteSpace(compoundIDProperty))
        {
          ThrowNewSystemException(Tr.Translate("The Compound User ID property must be defined in case of multiple class key values."));
        }
        string currUserName0 = lstUserNames[0];
        ExtractUserIDFromDomain(userNameAttr, ref currUserName0);
        AlfaSql mySqlObj = new AlfaSql("Person", "");
        AlfaDataSet ads;
        // With one value, a single USER_NAME match is used. With several, each value is tested
        // against USER_NAME and against every position in the comma list. For example the stored
        // value "a,b,c" matches "a" through 'a,%', "b" through '%,b,%' and "c" through '%,c'.
        if (lstUserNames.Count == 1)
        {

          string sFilter = AlfaSql.GetSqlString(currUserName0);
          mySqlObj.Where = "USER_NAME LIKE '" + sFilter + "'";
        }
        else
        {
          // In the multi-value case the first value becomes the login name, and a newly created
          // user is stored under it.
          anInfo.Username = currUserName0;
          var sb = new System.Text.StringBuilder();
          sb.Append("(OR ");
          for (int i = 0; i < lstUserNames.Count; ++i)
          {
            string aUserName = AlfaSql.GetSqlString(lstUserNames[i]);

            sb.Append(string.Format(" USER_NAME LIKE '{0}'", aUserName));
            sb.Append(string.Format(" {0} LIKE '{1}'", compoundIDProperty, aUserName));
            sb.Append(string.Format(" {0} LIKE '%,{1},%'", compoundIDProperty, aUserName));
            sb.Append(string.Format(" {0} LIKE '%,{1}'", compoundIDProperty, aUserName));
            sb.Append(string.Format(" {0} LIKE '{1},%'", compoundIDProperty, aUserName));
          }
          sb.Append(" )");
          mySqlObj.Where = sb.ToString();
        }

        ads = modelSource.GetDataSet(mySqlObj);

        if (ads.Count > 0)
        {
          aRef = ads[0].Reference;
        }

        // No local match was found. A new user is created only when the directory login was
        // flagged SSO and the alias allows anonymous users, and otherwise the login fails.
        if (aRef.IsEmpty)
        {
          if ((anInfo.IsSSOUser == false) || (modelSource.Alias.AllowAnonymousUser == false))
          {
            ThrowNewLoginException();
          }

          AlfaInstance instNew = CreateBriritorInstance(ds, 0);
          if (instNew == null)
          {
            ThrowNewLoginException();
          }
          aRef = instNew.Reference;

          // The login-detail instance is created along with the Person. It takes the password
          // fields and is inserted together with the Person.
          AlfaReference refLdetails = modelSource.Context.GetRefValue(instNew, "LOGINDETAIL");
          AlfaInstance instLdetails = modelSource.Context.GetInstance(refLdetails);

          instNew.PutValue("USER_NAME", anInfo.Username);
          instNew.PutValue("TYPE", (int)UserType.Anonymous);
          instNew.PutValue("EXTERNAL_ID", userDN);
          instNew.PutValue("EXTERNAL_SOURCE", source.Name);
          if (lstUserNames.Count > 0 && string.IsNullOrWhiteSpace(compoundIDProperty) == false)
          {
            instNew.PutValue(compoundIDProperty, lstUserNames.ToCommaString());
          }

          AlfaUser absUser = new AlfaUser(anInfo.Username);
          absUser.Reference = instNew.Reference;

          if (!string.IsNullOrWhiteSpace(anInfo.Password))
          {
            string salt;
            // Only a salted hash is stored. The salt goes into PASSWORD_ID, and CHANGEPASSWORD is
            // cleared because the password comes from the directory.
            string hashPass = AlfaPasswordCryptoUtils.EncryptNewPassword(anInfo.Password, out salt);
            modelSource.Context.PutValue(refLdetails, "PASSWORD", hashPass);
            modelSource.Context.PutValue(refLdetails, "PASSWORD_ID", salt);
            modelSource.Context.PutValue(refLdetails, "PWDLASTUPDATE", DateTime.Now);
            modelSource.Context.PutValue(refLdetails, "CHANGEPASSWORD", false);
          }

          var strRelations = UpdateExternalRelations(anInfo, instNew, ds);

          if ((strRelations.Any()) && (instNew.Class.HasProperty("EXTERNAL_ADBTO")))
          {
            // The related external IDs are joined with _sDefaultDelimiter, but only if the class
            // has the property.
            instNew.PutValue("EXTERNAL_ADBTO", string.Join(_sDefaultDelimiter, strRelations));
          }

          AlfaInstArray lstCreatedInstances = new AlfaInstArray();
          lstCreatedInstances.Add(instNew);
          lstCreatedInstances.Add(instLdetails);
          modelSource.InsertInstancesIntoDatabase(lstCreatedInstances, true);
        }
        else
        {
          humanInst = modelSource.GetActualInstance(aRef);

          if (humanInst != null)
          {
            // The stored USER_NAME becomes the session's name, so later steps use the local
            // spelling.
            anInfo.Username = modelSource.Context.GetStrValue(humanInst, "USER_NAME");
            humanInst.PutValue("EXTERNAL_ID", userDN);
            humanInst.PutValue("EXTERNAL_SOURCE", source.Name);
            if (lstUserNames.Count > 0 && string.IsNullOrWhiteSpace(compoundIDProperty) == false)
            {
              humanInst.PutValue(compoundIDProperty, lstUserNames.ToCommaString());
            }

            UpdateBriritorInstance(ds, 0, humanInst);
            var strRelations = UpdateExternalRelations(anInfo, humanInst, ds);

            if ((strRelations.Any()) && (humanInst.Class.HasProperty("EXTERNAL_ADBTO")))
            {
              humanInst.PutValue("EXTERNAL_ADBTO", string.Join(_sDefaultDelimiter, strRelations));
            }

            AlfaInstArray lstUpdatedInstances = new AlfaInstArray();
            lstUpdatedInstances.Add(humanInst);
            modelSource.UpdateInstancesDirect(lstUpdatedInstances, false, true);
            aRef = humanInst.Reference;
          }
        }

        return;
      }
      catch (Exception e)
      {
        LogHelper.WriteDebug(LogSubjects.Authentication, "LDAP.SearchUser Error: '" + e.Message + "'");
        throw e;
      }
      finally
      {
        Close();
      }
    }

    /// <summary>
    /// Escapes every filter metacharacter, '*' included, as \xx hex. For example "a*b(c)" gives
    /// "a\2ab\28c\29". Both callers reject empty or whitespace names first.
    /// </summary>
    private static string EscapeLDAPFilterValue(string aValue)
    {
      var sb = new StringBuilder(aValue.Length);
      foreach (char c in aValue)
      {
        switch (c)
        {
          case '\\': sb.Append("\\5c"); break;
          case '*': sb.Append("\\2a"); break;
          case '(': sb.Append("\\28"); break;
          case ')': sb.Append("\\29"); break;
          case '\0': sb.Append("\\00"); break;
          case '/': sb.Append("\\2f"); break;
          default: sb.Append(c); break;
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// Picks one part of a structured user value. For example, with delimiter "," and position 0,
    /// "CN=jdoe,OU=Users" gives "CN=jdoe" and then "jdoe". A part without '=' is used whole. It
    /// returns false and leaves uid unchanged when no delimiter or no valid position is configured.
    /// </summary>
    private bool ExtractUserIDFromDomain(AlfaExternalAttribute userNameAttr, ref string uid)
    {
      if (string.IsNullOrEmpty(userNameAttr.Delimiter) || userNameAttr.Position < 0)
      {
        return false;
      }

       AlfaStrArray arrValues = new AlfaStrArray();
      arrValues.Set(uid, userNameAttr.Delimiter);

      // A position beyond the parts found is a configuration error, and it always throws.
      if(arrValues.Count <= userNameAttr.Position)
      {
        ThrowNewSystemException(
          string.Format(Tr.Translate("Wrong value position {0} in attribute {1}"), 
          userNameAttr.Position, userNameAttr.ExternalName));
      }
      arrValues = new AlfaStrArray(arrValues[userNameAttr.Position], '=');
      if (arrValues.Count == 1)
      {
        uid = arrValues[0];
      }
      else
      {
        uid = arrValues[1];
      }
      return true;
    }

    /// <summary>
    /// Separator for the relation IDs written to EXTERNAL_ADBTO.
    /// </summary>
    public static string _sDefaultDelimiter = "|";

    /// <summary>
    /// For each relation mapping of the current Person mapping, it collects the related DNs from
    /// the directory. Each found DN gets a new relation row, and any existing row for the same
    /// target is deleted. It returns every related DN found across all mappings, for
    /// EXTERNAL_ADBTO.
    /// </summary>
    private AlfaStrArray UpdateExternalRelations(AlfaLoginInfo anInfo, AlfaInstance anInst, AlfaDataSet ds)
    {
      string userDN = ds[0].Tag as string;

      AlfaStrArray lExternalIds = new AlfaStrArray();
      for (int i = 0; i < currExtObject.Relations.Count; i++)
      {
        AlfaRefArray forDeletion = new AlfaRefArray();

        AlfaExternalRelation extRelation = currExtObject.Relations[i];
        AlfaClass aClass = modelSource.FindClassByName(AlfaExternalRelation.AlfaClass);
        if (aClass == null)
        {
          // Relation mappings whose class is not in the model are skipped.
          continue;
        }
        string filterBy = "(objectclass=" + extRelation.ExternalClass + ")";

        AlfaStrArray relDNs = new AlfaStrArray();
        if (!string.IsNullOrWhiteSpace(extRelation.ExternalQuery))
        {
          filterBy = "(&" + filterBy + extRelation.ExternalQuery + ")";
          // Both placeholder spellings in the configured query are replaced with the user's DN.
          filterBy = filterBy.Replace(":USERDN", userDN);
          filterBy = filterBy.Replace("@USERDN", userDN);
          _currHandler.GetRelationsByQuery(ds, filterBy, relDNs);
        }
        else if (!string.IsNullOrWhiteSpace(extRelation.ExternalAttribute))
        {
          _currHandler.GetRelationsByAttribute(ds, filterBy, extRelation.ExternalAttribute, relDNs);
        }
        else continue;

        AlfaSql filterInst = new AlfaSql(AlfaExternalRelation.AlfaClass, extRelation.ToProperty);

        // Loads this user's existing rows for this relation name, so that rows for targets found
        // again can be replaced.
        filterInst.Where = "(AND " + extRelation.RelationProperty + " = '" +
          extRelation.RelationName + "' " + AlfaExternalRelation.FromProperty + " = '" +
          AlfaSql.GetSqlString(userDN) + "')";

        AlfaDataSet relDS = modelSource.GetDataSet(filterInst);

        AlfaInstArray lExtInstances = new AlfaInstArray();

        for (int j = 0; j < relDNs.Count; ++j)
        {
          string id2 = relDNs[j];
          lExternalIds.Add(id2);
          AlfaDataSetRow rel = relDS.FindRowByValue(extRelation.ToProperty, id2);
          if (rel != null)
          {
            forDeletion.Add(rel.Reference);
          }

          // Each relation row gets a freshly reserved ID and is tagged with the login's AuthGuid.
          long id = modelSource.ReserveInstanceId(aClass, 1);
          AlfaInstance externRelation = (AlfaInstance)aClass.CreateInstance(id);
          externRelation.PutValue(extRelation.RelationProperty, extRelation.RelationName);
          externRelation.PutValue(AlfaExternalRelation.FromProperty, userDN);
          externRelation.PutValue(extRelation.ToProperty, id2);
          externRelation.PutValue("GUID", anInfo.AuthGuid);
          lExtInstances.Add(externRelation);
        }
        if (lExtInstances.Count > 0)
        {
          // New rows are inserted before the old rows are deleted.
          modelSource.InsertInstancesIntoDatabase(lExtInstances);
        }

        if (forDeletion.Count > 0)
        {
          modelSource.DeleteInstances(forDeletion);
        }
      }

      return lExternalIds;
    }

    /// <summary>
    /// ORs an equality test for every attribute marked UseForLogin. For example uid and mail with
    /// "jdoe" give "(|(uid=jdoe)(mail=jdoe))". The value goes in unescaped, so callers pass it
    /// through EscapeLDAPFilterValue first. It throws when no login attribute is configured.
    /// </summary>
    public override string GetUserNameWhereStatement(string anUserName)
    {
      string sUserWhereStatement = "";

      for (int nI = 0; nI < currExtObject.Attributes.Count; nI++)
      {
        AlfaExternalAttribute anAttribute = currExtObject.Attributes[nI];
        if (anAttribute.UseForLogin)
        {
          sUserWhereStatement = sUserWhereStatement + "(" + anAttribute.ExternalName + "=" + anUserName + ")";
        }
      }
      if (sUserWhereStatement == "")
      {
        ThrowNewSystemException(Tr.Translate("No attributes have been defined for the login."));
      }
      if (sUserWhereStatement != "")
      {
        sUserWhereStatement = "(|" + sUserWhereStatement + ")";
      }
      return sUserWhereStatement;
    }
  }
};
