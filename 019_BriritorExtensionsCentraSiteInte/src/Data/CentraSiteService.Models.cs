/*
 * Holds data classes that Newtonsoft.Json maps to and from CentraSite JSON, plus loaders for
 * connection rows and a holder for HTTP settings. A request nests as csJSONRequest wrapping
 * csRequest, which wraps collection classes such as csServices; each of these wraps a list under a
 * singular property name. Members marked JsonIgnore carry Briritor-side state that is kept out of
 * serialization. CentraSiteDBConnection reads rows of table CENTRASITECONNECTION through the
 * context's model source. csHTTPClient turns a CentraSiteConfig into a base URL, a Basic
 * authorization header, a timeout, a proxy and a thread limit.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Extensions;
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;

namespace Briritor.Extensions.CentraSiteInterface.Data
{
    // Helper classes
    #region Helper Classes

    public class ServiceDetails
    {
        public AlfaReference svcRef { get; set; }
        public AlfaReference userRef { get; set; }
        public AlfaReference orgRef { get; set; }
        public bool hasRol { get; set; }
        public string csOwnerKey { get; set; }

        public string csOrgKey { get; set; }
        public string Connection { get; set; }
    }

    public class csClassification
    {
        public string concept { get; set; }
        public string taxonomy { get; set; }
        public string classificationAttributeName { get; set; }
    }

    public class csClassifications
    {
        /// <summary>
        /// The single list property gives the JSON shape {"classification":[...]}. csOrganizations,
        /// csServices, csUsers and csEmailAddresses wrap their lists the same way.
        /// </summary>
        public List<csClassification> classification { get; set; }
    }

    public class csEmailAddress
    {
        public string address { get; set; }
        public string type { get; set; }
    }

    public class csEmailAddresses
    {
        public List<csEmailAddress> emailAddress { get; set; }
    }

    public class csErrorMSG
    {
        public String message { get; set; }
    }

    public class csLifecycleState
    {
        /// <summary>
        /// A csInternationalString is a list of locale/value pairs, so a name can hold one text per
        /// locale.
        /// </summary>
        public csInternationalString name { get; set; }
        public csInternationalString desc { get; set; }
    }

    public class csOrganization
    {
        public csInternationalString name { get; set; }
        public string key { get; set; }
        public csInternationalString desc { get; set; }
        /// <summary>
        /// Children nest as another csOrganizations wrapper, so an organization tree serializes
        /// recursively. Parent and root are single objects.
        /// </summary>
        public csOrganizations childOrganizations { get; set; }
        public csServices services { get; set; }
        public csOrganization parentOrganization { get; set; }
        public csOrganization rootOrganization { get; set; }
        /// <summary>
        /// This member is typed as a single csOrganization, not as a list or wrapper.
        /// </summary>
        public csOrganization descendantOrganizations { get; set; }
        public string clientId { get; set; }
        public csErrorMSG error { get; set; }
        /// <summary>
        /// Attribute here is this namespace's class (a name, a value list and a type), not
        /// System.Attribute.
        /// </summary>
        public List<Attribute> attributes { get; set; }
        public csUser owner { get; set; }
    }

    public class csOrganizations
    {
        public List<csOrganization> organization { get; set; }
    }

    public class csPersonName
    {
        public string firstName { get; set; }
        public string fullName { get; set; }
        public string middleName { get; set; }
        public string lastName { get; set; }
    }

    /// <summary>
    /// None of these members is required. With Newtonsoft.Json's default settings, members left
    /// unset are written as null.
    /// </summary>
    public class csRequest
    {
        public csServices services { get; set; }
        public string key { get; set; }
        public csSearchService searchService { get; set; }
        public csSearchOrganization searchOrganization { get; set; }
        public csSettings settings { get; set; }
        public csOrganizations organizations { get; set; }
        public csUsers users { get; set; }
    }

    public class csKeys
    {
        public List<string> key { get; set; }
    }

    public class csJSONRequest
    {
        /// <summary>
        /// Places the request under a top-level "csRequest" JSON property.
        /// </summary>
        public csRequest csRequest { get; set; }
    }

    public class csSearchOrganization
    {
        public List<string> findQualifiers { get; set; }
        public List<string> namePatterns { get; set; }
        public List<string> classifications { get; set; }
        public List<string> specifications { get; set; }
        public List<string> externalIdentifiers { get; set; }
        public List<string> externalLinks { get; set; }
    }

    public class csSearchService
    {
        public string assetType { get; set; }
        public string key { get; set; }
        public List<string> keys { get; set; }
        public List<Attribute> attributes { get; set; }
    }

    public class csSearchUser
    {
        public List<string> userIds { get; set; }
    }

    public class csService
    {
        /*Custom Property*/
        [JsonIgnore]
        public string databaseConnection;
        /// <summary>
        /// These JsonIgnore fields and the JsonIgnore properties below keep connection and Briritor
        /// reference data on a service object. They are never written to or read from CentraSite
        /// JSON.
        /// </summary>
        [JsonIgnore]
        public string databaseConnectionName;
        [JsonIgnore]
        public string dataConnectionName;
        [JsonIgnore]
        public string connectionName;

        public csInternationalString name { get; set; }
        public csInternationalString desc { get; set; }
        public string key { get; set; }
        public string createdDate { get; set; }
        public string modifiedDate { get; set; }
        public string version { get; set; }
        public csUser owner { get; set; }
        public string assetType { get; set; }
        public string wsdlFile { get; set; }
        public string productConceptName { get; set; }
        public csOrganization submittingOrganization { get; set; }
        public string state { get; set; }
        public csLifecycleState lifeCycleState { get; set; }
        public string serviceNamespace { get; set; }
        /// <summary>
        /// Free-form attributes, each a name with a list of values and a type.
        /// </summary>
        public List<Attribute> attributes { get; set; }
        public csErrorMSG error { get; set; }
        public string clientId { get; set; }
        public string product { get; set; }
        public string apiMaturityStatus { get; set; }
        [JsonIgnore]
        public string ServiceRegistry { get; set; }

        /// <summary>
        /// Associations, REST resources and operations are plain lists, not wrapped the way
        /// csServices wraps its list.
        /// </summary>
        public List<Association> associations { get; set; }
        public List<Resource> resources { get; set; }
        public List<Operation> operations { get; set; }
        public string displayVersion { get; set; }
        [JsonIgnore]
        public AlfaReference integrationConUsageRef { get; set; }
        [JsonIgnore]
        public bool IsMasterRepository { get; set; }
        [JsonIgnore]
        public AlfaReference usageRef { get; set; }

        /// <summary>
        /// Starts as AlfaReference.Empty rather than null until a Briritor object is assigned.
        /// </summary>
        [JsonIgnore]
        public AlfaReference AlfaRef { get; set; } = AlfaReference.Empty;


    }

    public class Operation
    {
        public string key { get; set; }
        public string objectType { get; set; }
        public string name { get; set; }
        public string desc { get; set; }
    }

    public class Restmethod
    {
        public string key { get; set; }
        public string name { get; set; }
        public string desc { get; set; }
        public string httpMethod { get; set; }
        public string objectType { get; set; }
        public List<Restparameter> restparameters { get; set; }
    }

    public class Restparameter
    {
        public string key { get; set; }
        public string name { get; set; }
        public string dataType { get; set; }
        public string parameterType { get; set; }
        /// <summary>
        /// If the JSON omits this value, it deserializes as false.
        /// </summary>
        public bool required { get; set; }
    }

    public class Resource
    {
        public string key { get; set; }
        public string path { get; set; }
        public List<Restmethod> restmethods { get; set; }
    }

    public class Association
    {
        public string associationType { get; set; }
        public Target target { get; set; }
        public String targetType { get; set; }
        public string baseType { get; set; }
    }

    public class Target
    {
        public string key { get; set; }
        public csInternationalString name { get; set; }
        public string displayName { get; set; }
    }

    public class csServices
    {
        public List<csService> service { get; set; }
    }

    public class csSettings
    {
        public string hostName { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
        public bool createMissingOwner { get; set; }
        public bool createMissingOrganization { get; set; }
    }

    /// <summary>
    /// The value is a list so that multi-valued attributes fit; a single value becomes a
    /// one-element list.
    /// </summary>
    public class Attribute
    {
        public string  name { get; set; }
        public List<string> value { get; set; }
        public string  type { get; set; }
    }

    public class Attributes
    {
        public List<Attribute> lstAttributes { get; set; }
    }

    public class csState
    {
        public List<csLifecycleState> states { get; set; }
    }

    public class csUser
    {
        public List<csEmailAddress> emailAddress { get; set; }
        public string key { get; set; }
        public csInternationalString name { get; set; }
        public csPersonName personName { get; set; }
        public string clientId { get; set; }
        public csErrorMSG error { get; set; }
        public string userId { get; set; }
        public csOrganization organization { get; set; }
        public List<Attribute> attributes { get; set; }
        public List<csOrganization> providingOrganizations { get; set; }

      // Remove Domain Name from username 
      public string GetUserIdWithOutDomain()
      {
        if (userId != null)
        {
          string[] splitArray = userId.Split('\\');
          if (splitArray != null && splitArray.Length > 1)
          { 
            // Only the second segment is returned, so "a\b\c" yields "b".
            return splitArray[1];
          }
          else
          {
            return userId;
          }
        }
        else
        {
          // A null userId stays null; it is not turned into an empty string.
          return null;
        }
      }
    }

    public class csUsers
    {
        public List<csUser> user { get; set; }
    }

    public class csInternationalString
    {
        public List<csValue> value { get; set; }
    }

    public class csValue
    {
        public string locale { get; set; }
        public string value { get; set; }
    }


    /// <summary>
    /// Pairs a CentraSite object key with a connection name.
    /// </summary>
    public class ServiceRegistryID
    {
        public string connectionName;
        public string key;
    }

    /// <summary>
    /// Represents a row of table CENTRASITECONNECTION. The three static loaders build the same
    /// objects and differ only in their WHERE clause. Each loader fills REFSTR, Name, Connection
    /// and AutoServiceUpdate, and leaves ID, Staus and Description unset.
    /// </summary>
    public class CentraSiteDBConnection
    {
        public string ID;
        public string REFSTR;
        public string Name;
        public string Connection;
        public string Staus;
        public string Description;
        public bool AutoServiceUpdate;
        /// <summary>
        /// Loads the rows whose CONNECTION column matches any of the given names. Results follow
        /// the data set's row order, not the input order, and a name with no row simply has no
        /// entry.
        /// </summary>
        public static List<CentraSiteDBConnection> GetCetraSiteDBConnectionByName(List<string> lsConfigConNames, IAlfaContext aCntx) 
        {
            List<CentraSiteDBConnection> lsCentraSiteConnections = new List<CentraSiteDBConnection>();
            // Builds a quoted IN list and doubles any single quote inside a value, so ["Prod",
            // "Dev's"] becomes 'Prod','Dev''s'. A null entry becomes '' because string.Join writes
            // null as empty text.
            string toQueryConName = "'" + string.Join("','", lsConfigConNames.Select(n => n?.Replace("'", "''"))) + "'";
            string strCentraSiteConnection = "SELECT  * from CENTRASITECONNECTION where CONNECTION in(" + toQueryConName + ")";
            AlfaDataSet _dataSet = aCntx.ModelSource.GetDataSetSql(strCentraSiteConnection);
            // A null or empty data set skips the loop, so the caller gets an empty list, not null.
            if (!AlfaDataSet.IsNullOrEmpty(_dataSet))
            {
                for (int i = 0; i < _dataSet.Count; i++)
                {
                    CentraSiteDBConnection _connection = new CentraSiteDBConnection();
                    _connection.REFSTR = _dataSet.GetString(i, "REFSTR");
                    _connection.Name= _dataSet.GetString(i, "Name", false);
                    _connection.Connection = _dataSet.GetString(i, "Connection", false);
                    _connection.AutoServiceUpdate = _dataSet.GetBool(i, "AutoServiceUpdate");
                    lsCentraSiteConnections.Add(_connection);
                }
            }
            return lsCentraSiteConnections;            
        }
        /// <summary>
        /// Loads every row of the table with no filter, using the same field mapping.
        /// </summary>
        public static List<CentraSiteDBConnection> GetAllCetraSiteDBConnections(IAlfaContext aCntx)
        {
            List<CentraSiteDBConnection> lsCentraSiteConnections = new List<CentraSiteDBConnection>();
            string strCentraSiteConnection = "SELECT  * from CENTRASITECONNECTION";
            AlfaDataSet _dataSet = aCntx.ModelSource.GetDataSetSql(strCentraSiteConnection);
            if (!AlfaDataSet.IsNullOrEmpty(_dataSet))
            {
                for (int i = 0; i < _dataSet.Count; i++)
                {
                    CentraSiteDBConnection _connection = new CentraSiteDBConnection();
                    _connection.REFSTR = _dataSet.GetString(i, "REFSTR");
                    _connection.Name = _dataSet.GetString(i, "Name", false);
                    _connection.Connection = _dataSet.GetString(i, "Connection", false);
                    _connection.AutoServiceUpdate = _dataSet.GetBool(i, "AutoServiceUpdate");
                    lsCentraSiteConnections.Add(_connection);
                }
            }
            return lsCentraSiteConnections;
        }

        /// <summary>
        /// Works like the name lookup but matches on the REFSTR column instead of CONNECTION.
        /// </summary>
        public static List<CentraSiteDBConnection> GetCetraSiteDBConnectionByRef(List<string> refSTRArray, IAlfaContext aCntx)
        {
            List<CentraSiteDBConnection> lsCentraSiteConnections = new List<CentraSiteDBConnection>();
            // Uses the same quoting as the name lookup, with each single quote doubled inside a
            // REFSTR value.
            string toQueryConName = "'" + string.Join("','", refSTRArray.Select(r => r?.Replace("'", "''"))) + "'";
            string strCentraSiteConnection = "SELECT  * from CENTRASITECONNECTION where REFSTR in(" + toQueryConName + ")";
            AlfaDataSet _dataSet = aCntx.ModelSource.GetDataSetSql(strCentraSiteConnection);
            if (!AlfaDataSet.IsNullOrEmpty(_dataSet))
            {
                for (int i = 0; i < _dataSet.Count; i++)
                {
                    CentraSiteDBConnection _connection = new CentraSiteDBConnection();
                    _connection.REFSTR = _dataSet.GetString(i, "REFSTR");
                    _connection.Name = _dataSet.GetString(i, "Name", false);
                    _connection.Connection = _dataSet.GetString(i, "Connection", false);
                    _connection.AutoServiceUpdate = _dataSet.GetBool(i, "AutoServiceUpdate");
                    lsCentraSiteConnections.Add(_connection);
                }
            }
            return lsCentraSiteConnections;
        }
    }

    /// <summary>
    /// Holds settings for calls to the CentraSite REST interface. The constructor fills the base
    /// URL, the JSON accept and content types, the authorization header, the timeout, the proxy and
    /// the thread count. It leaves method, resourceURL, payLoad, pageSize and queryString at their
    /// defaults.
    /// </summary>
    public class csHTTPClient
    {
        public string baseURL;
        public string method;
        public Dictionary<string, string> headers;
        public string resourceURL;
        public string payLoad;
        public string accept;
        public string contentType;
        public int timeout;
        public int pageSize;
        public NameValueCollection queryString;
        public WebProxy webProxy;
        public int MaxThreadCount;
        public string ServiceCertificatePath;

        public csHTTPClient(CentraSiteConfig _csConfig)
        {
            // Builds a Basic authentication header from the username and password joined by a
            // colon, turned into bytes with Encoding.Default, then Base64-encoded. For example,
            // user "u" with password "p" gives "Basic dTpw".
            string auth = "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(_csConfig.aConnection.CentraSiteUsername + ":" + _csConfig.aConnection.CentraSitePassword));
            // Appends the fixed path "/CentraSite/" to the configured URL, so a configured URL
            // that ends in a slash produces a double slash.
            this.baseURL = _csConfig.aConnection.CentraSiteURL + "/CentraSite/";
            Dictionary<string, string> dictHeaders = new Dictionary<string, string>();
            dictHeaders.Add("Authorization", auth);
            ServiceCertificatePath = _csConfig.aConnection.ServiceCertificatePath;
            this.contentType = "application/json";
            this.accept = "application/json";
            this.headers = dictHeaders;
            // Only a positive configured timeout is copied; otherwise timeout stays 0.
            if (_csConfig.aConnection.Timeout > 0)
            {
                this.timeout = _csConfig.aConnection.Timeout;
            }

            // GENERAL Proxy Configuration  - Leave to None to disable proxy.

            if (string.IsNullOrWhiteSpace(_csConfig.aConnection.Proxy))
            {
                // When the connection's proxy is blank, the general proxy of the configuration is
                // used, but only if it names a user. With no user, webProxy stays null and no
                // proxy is set here.
                if (!string.IsNullOrWhiteSpace(_csConfig.proxy?.User))
                {
                    ICredentials credentials = new NetworkCredential(_csConfig.proxy?.User, _csConfig.proxy?.Password, _csConfig.proxy?.Domain);
                    // The bypass list is empty; whether local addresses bypass the proxy comes
                    // from the configuration.
                    this.webProxy = new WebProxy(_csConfig.proxy?.Url, _csConfig.proxy.ByPassOnLocal, new string[] { }, credentials);
                }
            }
            else
            {
                // "None", in any letter case, disables the proxy; any other value is looked up as
                // the name of an additional proxy.
                if (!_csConfig.aConnection.Proxy.Equals("None", StringComparison.OrdinalIgnoreCase))
                {
                    AdditionalProxyInfo additionalProxy = _csConfig.aConnection.proxy.GetAdditionalProxy(_csConfig.aConnection.Proxy);

                    // As with the general proxy, an additional proxy without a user is not
                    // applied, and webProxy stays null.
                    if (!string.IsNullOrWhiteSpace(additionalProxy?.User))
                    {
                        ICredentials credentials = new NetworkCredential(additionalProxy?.User, additionalProxy?.Password, additionalProxy?.Domain);
                        this.webProxy = new WebProxy(additionalProxy?.Url, additionalProxy.ByPassOnLocal, new string[] { }, credentials);
                    }
                }
            }

            // Copies the thread limit from the configuration unchanged, with no range check.
            this.MaxThreadCount = _csConfig.MaxThreadCount;
        }
    }



    #endregion Helper Classes
}
