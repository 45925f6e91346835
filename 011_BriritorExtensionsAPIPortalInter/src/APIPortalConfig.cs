/*
 * Loads the APIPortalConfig XML object from the context, applies server variables to it,
 * deserializes it, and attaches the separately stored ServiceResourceMapping object. It then gives
 * each connection its proxy and links it to a database connection by name. All three entry points
 * repeat this loading sequence and differ only afterwards. The first GetConfig narrows the result
 * to one connection chosen by an execution instruction. The second can drop connections that have
 * no database connection. GetConnection returns a single connection by name without any database
 * lookup.
 */
using Briritor.Extensions.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ITPlanSolution.API;

using AlfaCore;
using QuanoLix;

namespace Briritor.Extensions.APIPortalInterface
{
    [XmlRoot(ElementName = "APIPortalConfig")]
    public class APIPortalConfig
    {
        /// <summary>
        /// Backing field for APIPortalConnections, whose setter derives Attributes for every
        /// connection whenever a value is assigned.
        /// </summary>
        APIPortalConnections _APIPortalConnections;

        [XmlAttribute(AttributeName = "MaxThreadCount")]
        public int MaxThreadCount { get; set; }
        /// <summary>
        /// Default proxy for connections with a blank Proxy attribute, and the source that named
        /// additional proxies are looked up from.
        /// </summary>
        [XmlElement(ElementName = "Proxy")]
        public ProxyInfo Proxy { get; set; }
        [XmlElement(ElementName = "APIPortalConnections")]
        public APIPortalConnections APIPortalConnections
        {
            get { return _APIPortalConnections; }
            // The setter iterates the list at once, so the value and its APIPortalConnection list
            // must both be non-null.
            set
            {
                _APIPortalConnections = value;
                foreach (var i in _APIPortalConnections.APIPortalConnection)
                {
                    // For example, a connection with Timeout 30 and PageSize 100 gets
                    // ConnectionAttributes(30, 100).
                    i.Attributes = new ConnectionAttributes(i.Timeout, i.PageSize);
                }
            }
        }

        /// <summary>
        /// Filled by each loader from the separate ServiceResourceMapping XML object, which
        /// replaces whatever deserialization placed here.
        /// </summary>
        public ServiceResourceMapping ServiceResourceMapping { get; set; }

        /// <summary>
        /// Set only by the GetConfig overload that takes execution instructions. It holds either
        /// the last connection with a database match or the connection named in the instruction.
        /// </summary>
        public APIPortalConnection CurrentDataConnection { get; set; }

        /// <summary>
        /// Returns the API portal entry if you want to run one data connection.        
        /// </summary>
        /// <param name="executionInstructions">Contains connection name and the database connection to run; separated by a dot: ConnectionName.DatabaseConnection.Example: APIPortal.Operation_CDM_AttributeQuery_v1_100</param>
        public static APIPortalConfig GetConfig(IAlfaContext aCntx, string executionInstructions)
        {
            // ApplyServerVarsToXmlObject adds entries to this list, and any entry is reported as
            // an invalid server variable and fails the load.
            var serverVars = new List<string>();
            APIPortalConfig config;
            AlfaXmlObject xmlObject = CommonUtils.GetXmlObject(aCntx, "APIPortalConfig");

            if (xmlObject == null)
            {
                throw new AlfaSolutionException(string.Format(ExtensionsTr.Translate("The XML object '{0}' cannot be found."), "APIPortalConfig"));
            }

            try
            {
                config = AlfaUtils.ApplyServerVarsToXmlObject(aCntx.ModelSource, xmlObject, serverVars, false).XmlDeserialize<APIPortalConfig>();
                if (serverVars.Count > 0)
                {
                    // This is thrown inside the try, so the catch below rewraps it as an
                    // AlfaDataGetterException prefixed with the XML parse message.
                    throw new Exception(
                        string.Format(ExtensionsTr.Translate("Invalid server variable(s) found in the configuration: {0}."), string.Join(", ", serverVars)));
                }
            }
            catch (Exception e)
            {
                // Every deserialization or server-variable failure ends up here, with the messages
                // from the whole exception chain combined into one.
                throw new AlfaDataGetterException(string.Format(APIPErrorMsg.XmlParse.Tr(), "APIPortalConfig") + ": " + e.GetCombinedMessageFromAllExceptions());
            }

            AlfaXmlObject Resource = CommonUtils.GetXmlObject(aCntx, "ServiceResourceMapping");
            // The ServiceResourceMapping object is checked the same way as
            // APIPortalConfig.
            if (Resource == null)
            {
                throw new AlfaSolutionException(string.Format(ExtensionsTr.Translate("The XML object '{0}' cannot be found."), "ServiceResourceMapping"));
            }
            // Unlike APIPortalConfig, this XmlDef is deserialized directly, without
            // server-variable substitution.
            config.ServiceResourceMapping = XmlHelper.XmlDeserialize<ServiceResourceMapping>(Resource.XmlDef);

            if (config.APIPortalConnections == null)
            {
                throw new AlfaDataGetterException(ExtensionsTr.Translate("Define API Portal connections."));
            }

            // Proxy resolution works as follows. A blank Proxy takes the global Proxy, and any
            // value other than "None" is looked up as a named additional proxy. An exact,
            // case-sensitive "None" leaves ActiveProxyInfo as it is.
            foreach (var con in config.APIPortalConnections.APIPortalConnection)
            {
                if (string.IsNullOrWhiteSpace(con.Proxy))
                {
                    con.ActiveProxyInfo = config.Proxy;
                }
                else if (!con.Proxy.Equals("None"))
                {
                    con.ActiveProxyInfo = config.Proxy.GetAdditionalProxy(con.Proxy);
                }
            }
            // A single lookup covers all connection names, and the resulting list is reused by the
            // matching loop and by the instruction branch below.
            IList<APIPortalDBConnection> dbCons = APIPortalDBConnection.GetDBConnectionByConfigName(config.APIPortalConnections.APIPortalConnection.Select(s => s.Name).ToList(), aCntx);

            foreach (var con in config.APIPortalConnections.APIPortalConnection)
            {
                if (string.IsNullOrWhiteSpace(con.Name))
                {
                    throw new AlfaDataGetterException(ExtensionsTr.Translate("Provide a valid connection name in the XML object 'APIGatewayConfig'."));
                }
                // A database connection matches when its Connection equals the portal connection's
                // Name exactly. The first such entry is used.
                var dbCon = dbCons.FirstOrDefault(s => s.Connection.Equals(con.Name));
                if (dbCon != null)
                {
                    // CurrentDataConnection is the same object as con, so every matched connection
                    // keeps its database fields. The last match in list order ends up as
                    // CurrentDataConnection.
                    config.CurrentDataConnection = con;
                    config.CurrentDataConnection.databaseConnection = dbCon.REFSTR;
                    config.CurrentDataConnection.databaseConnectionName = dbCon.Name;
                }
            }

            // Execution instructions override the selection made above.
            if (!string.IsNullOrWhiteSpace(executionInstructions))
            {
                // Passing this check guarantees exactly two parts, which makes instructions[1]
                // below safe to index.
                if (!IsValidExecutionInstruction(config, executionInstructions))
                {
                    throw new AlfaDataGetterException(ExtensionsTr.Translate("Invalid execution instructions."));
                }
                else
                {
                    List<string> instructions = executionInstructions.Split('.').ToList();
                    // Cleared so that a connection name matching nothing can be detected after the
                    // loop.
                    config.CurrentDataConnection = null;
                    foreach (var con in config.APIPortalConnections.APIPortalConnection)
                    {
                        if (string.IsNullOrWhiteSpace(con.Name))
                        {
                            throw new AlfaDataGetterException(ExtensionsTr.Translate("Provide a valid connection name in the execution instruction."));
                        }
                        // If two connections share the first part's name, the later one wins.
                        if (instructions[0].Equals(con.Name))
                        {
                            var dbCon = dbCons.FirstOrDefault(s => s.Connection.Equals(con.Name));
                            config.CurrentDataConnection = con;
                            // dbCon may be null here. The null-conditional then stores null, and
                            // the check below rejects it.
                            config.CurrentDataConnection.databaseConnection = dbCon?.REFSTR;
                            config.CurrentDataConnection.databaseConnectionName = dbCon?.Name;
                        }
                    }
                    if (config.CurrentDataConnection == null)
                    {
                        throw new AlfaDataGetterException(ExtensionsTr.Translate("Invalid execution instruction."));
                    }
                    if (config.CurrentDataConnection.databaseConnection == null)
                    {
                        throw new AlfaDataGetterException(ExtensionsTr.Translate("Define a valid database connection in the execution instruction."));
                    }
                    // For example, "Portal.A,B" keeps only the DataConnections named A and B.
                    // Names are compared exactly and without trimming, so "A, B" would look for "
                    // B".
                    var lstDataConnections = instructions[1].Split(',').ToList();
                    // The connection's DataConnection list is filtered in place. Nothing is
                    // filtered when DataImport or DataConnectivityInfo is null.
                    config.CurrentDataConnection.DataImport?.DataConnectivityInfo?.DataConnection.RemoveAll(s => !lstDataConnections.Contains(s.Name));
                }
            }

            return config;
        }

        /// <summary>
        /// This loads the same way as the overload above but never sets CurrentDataConnection.
        /// Instead it fills the database fields on every matched connection.
        /// </summary>
        public static APIPortalConfig GetConfig(IAlfaContext aCntx, bool validate = false)
        {
            var serverVars = new List<string>();
            APIPortalConfig config;
            AlfaXmlObject xmlObject = CommonUtils.GetXmlObject(aCntx, "APIPortalConfig");

            if (xmlObject == null)
            {
                throw new AlfaSolutionException(string.Format(ExtensionsTr.Translate("The XML object '{0}' cannot be found."), "APIPortalConfig"));
            }

            try
            {
                config = AlfaUtils.ApplyServerVarsToXmlObject(aCntx.ModelSource, xmlObject, serverVars, false).XmlDeserialize<APIPortalConfig>();
                if (serverVars.Count > 0)
                {
                    throw new Exception(
                        string.Format(ExtensionsTr.Translate("Invalid server variable(s) found in the configuration: {0}."), string.Join(", ", serverVars)));
                }
            }
            catch (Exception e)
            {
                throw new AlfaDataGetterException(string.Format(APIPErrorMsg.XmlParse.Tr(), "APIPortalConfig") + ": " + e.GetCombinedMessageFromAllExceptions());
            }

            AlfaXmlObject Resource = CommonUtils.GetXmlObject(aCntx, "ServiceResourceMapping");
            if (Resource == null)
            {
                throw new AlfaSolutionException(string.Format(ExtensionsTr.Translate("The XML object '{0}' cannot be found."), "ServiceResourceMapping"));
            }
            config.ServiceResourceMapping = XmlHelper.XmlDeserialize<ServiceResourceMapping>(Resource.XmlDef);

            if (config.APIPortalConnections == null)
            {
                throw new AlfaDataGetterException(ExtensionsTr.Translate("Define API Portal connections."));
            }

            foreach (var con in config.APIPortalConnections.APIPortalConnection)
            {
                if (string.IsNullOrWhiteSpace(con.Proxy))
                {
                    con.ActiveProxyInfo = config.Proxy;
                }
                else if (!con.Proxy.Equals("None"))
                {
                    con.ActiveProxyInfo = config.Proxy.GetAdditionalProxy(con.Proxy);
                }
            }
            IList<APIPortalDBConnection> dbCons = APIPortalDBConnection.GetDBConnectionByConfigName(config.APIPortalConnections.APIPortalConnection.Select(s => s.Name).ToList(), aCntx);

            foreach (var con in config.APIPortalConnections.APIPortalConnection)
            {
                if (string.IsNullOrWhiteSpace(con.Name))
                {
                    throw new AlfaDataGetterException(ExtensionsTr.Translate("Provide a valid connection name."));
                }
                // Only this overload requires every connection to carry AssetTypeMappings.
                if (con.AssetTypeMappings == null)
                {
                    throw new AlfaDataGetterException(ExtensionsTr.Translate("Provide a valid asset mapping in the XML object APIPortalConfig."));
                }
                var dbCon = dbCons.FirstOrDefault(s => s.Connection.Equals(con.Name));
                if (dbCon != null)
                {
                    con.databaseConnection = dbCon.REFSTR;
                    con.databaseConnectionName = dbCon.Name;
                }
            }

            // Validation fails when no database connection exists at all. Otherwise it keeps only
            // connections that received a database connection name. For example, with three
            // connections and one match, one connection remains.
            if (validate)
            {
                if (dbCons.Count == 0)
                {
                    throw new AlfaDataGetterException(ExtensionsTr.Translate("Define at least one database connection."));
                }
                config.APIPortalConnections.APIPortalConnection.RemoveAll(s => string.IsNullOrWhiteSpace(s.databaseConnectionName));
            }

            return config;
        }

        /// <summary>
        /// This resolves proxies but skips the database lookup, so the databaseConnection fields of
        /// the result stay unset.
        /// </summary>
        public static APIPortalConnection GetConnection(IAlfaContext aCntx, string connectionName)
        {
            var serverVars = new List<string>();
            APIPortalConfig config;
            AlfaXmlObject xmlObject = CommonUtils.GetXmlObject(aCntx, "APIPortalConfig");

            if (xmlObject == null)
            {
                throw new AlfaSolutionException(string.Format(ExtensionsTr.Translate("The XML object '{0}' cannot be found."), "APIPortalConfig"));
            }

            try
            {
                config = AlfaUtils.ApplyServerVarsToXmlObject(aCntx.ModelSource, xmlObject, serverVars, false).XmlDeserialize<APIPortalConfig>();
                if (serverVars.Count > 0)
                {
                    throw new Exception(
                        string.Format(ExtensionsTr.Translate("Invalid server variable(s) found in the configuration: {0}."), string.Join(", ", serverVars)));
                }
            }
            catch (Exception e)
            {
                throw new AlfaDataGetterException(string.Format(APIPErrorMsg.XmlParse.Tr(), "APIPortalConfig") + ": " + e.GetCombinedMessageFromAllExceptions());
            }

            AlfaXmlObject Resource = CommonUtils.GetXmlObject(aCntx, "ServiceResourceMapping");
            if (Resource == null)
            {
                throw new AlfaSolutionException(string.Format(ExtensionsTr.Translate("The XML object '{0}' cannot be found."), "ServiceResourceMapping"));
            }
            config.ServiceResourceMapping = XmlHelper.XmlDeserialize<ServiceResourceMapping>(Resource.XmlDef);

            if (config.APIPortalConnections == null)
            {
                throw new AlfaDataGetterException(ExtensionsTr.Translate("You must define the XML element 'APIPortalConnection' in the XML object APIPortalConfig."));
            }

            foreach (var con in config.APIPortalConnections.APIPortalConnection)
            {
                if (string.IsNullOrWhiteSpace(con.Proxy))
                {
                    con.ActiveProxyInfo = config.Proxy;
                }
                else if (!con.Proxy.Equals("None"))
                {
                    con.ActiveProxyInfo = config.Proxy.GetAdditionalProxy(con.Proxy);
                }
            }

            // The name must match exactly and case-sensitively, and the first match is returned.
            // The result is null when no connection has that name.
            return config.APIPortalConnections.APIPortalConnection.FirstOrDefault(con => con.Name.Equals(connectionName));
        }

        /// <summary>
        /// This only checks that splitting on '.' gives exactly two parts. "A.B" and "A." pass,
        /// while "A" and "A.B.C" fail. GetConfig validates the names themselves afterwards.
        /// </summary>
        public static bool IsValidExecutionInstruction(APIPortalConfig config, string executionInstructions)
        {
            bool isValid = false;
            var instructions = executionInstructions.Split('.').ToList();
            if (instructions.Count != 2)
            {
                return isValid;
            }
            isValid = true;
            return isValid;
        }
    }
}
