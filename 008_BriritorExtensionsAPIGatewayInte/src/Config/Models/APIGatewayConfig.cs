/*
 * Deserializes the gateway configuration XML object into this class and prepares its connections
 * for the import and export interfaces. Each loader fetches the XML object, applies server
 * variables, and reports any invalid variable or parse failure as an AlfaDataGetterException. It
 * then resolves each connection's proxy. Both GetConfig overloads also load ServiceResourceMapping
 * from its own XML object, normalize base paths, and attach database connections by matching
 * connection names. The import overload additionally chooses CurrentDataConnection, either from
 * the name matches or from an execution instruction, and trims that connection's data connections
 * to the names the instruction lists.
 */
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.APIGatewayInterface.Common;
using Constants = Briritor.Extensions.APIGatewayInterface.Common.Constants;
using Briritor.Extensions.APIGatewayInterface.DBConnection;
using Briritor.Extensions.Helpers;
using ITPlanSolution.API;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Briritor.Extensions.APIGatewayInterface.Config.Models
{
    [XmlRoot(ElementName = "APIGatewayConfig")]
    public class APIGatewayConfig
    {
        /// <summary>
        /// Backing field that lets the setter post-process connections as soon as the serializer
        /// assigns them.
        /// </summary>
        private APIGatewayConnections _APIGatewayConnections;

        [XmlElement(ElementName = "Proxy")]
        public ProxyInfo Proxy { get; set; }

        [XmlAttribute(AttributeName = "MaxThreadCount")]
        public int MaxThreadCount { get; set; }

        [XmlAttribute(AttributeName = "DefultConnection")]
        public string DefultConnection { get; set; }


        /// <summary>
        /// Both GetConfig overloads overwrite this with the separately loaded mapping object,
        /// replacing anything deserialization placed here.
        /// </summary>
        public ServiceResourceMapping ServiceResourceMapping { get; set; }

        [XmlElement(ElementName = "APIGatewayConnections")]
        public APIGatewayConnections APIGatewayConnections
        {
            get => _APIGatewayConnections;
            // The serializer calls this setter, which builds each connection's Attributes from its
            // Timeout and PageSize. It iterates the value at once, so it expects a non-null value
            // with a non-null connection list.
            set
            {
                _APIGatewayConnections = value;
                foreach (var conn in _APIGatewayConnections.APIGatewayConnection)
                {
                    conn.Attributes = new ConnectionAttributes(conn.Timeout, conn.PageSize);
                }
            }
        }

        /// <summary>
        /// Set only by the import GetConfig: it is the connection that the import works against.
        /// </summary>
        public APIGatewayConnection CurrentDataConnection { get; set; }


        #region Load Config

        /// <summary>
        /// Get config for import ( Import Interface only)
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="executionInstructions"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        /// <exception cref="AlfaSolutionException"></exception>
        /// <exception cref="AlfaDataGetterException"></exception>
        public static APIGatewayConfig GetConfig(IAlfaContext aCntx, string executionInstructions)
        {
            List<string> invalidServerVars = new List<string>();
            APIGatewayConfig config;
            AlfaXmlObject configXml = CommonUtils.GetXmlObject(aCntx, Constants.ConfigName);
            if (configXml is null)
                throw new AlfaSolutionException(string.Format(ExtensionsTr.Translate("The XML object '{0}' cannot be found."), Constants.ConfigName));
            // The invalid-variable exception thrown inside the try is also caught and rewrapped,
            // so every failure here surfaces as the XmlParse message plus the combined inner
            // messages.
            try
            {
                config = AlfaUtils.ApplyServerVarsToXmlObject(aCntx.ModelSource, configXml, invalidServerVars).XmlDeserialize<APIGatewayConfig>();
                if (invalidServerVars.Count > 0)
                    throw new Exception(string.Format(ExtensionsTr.Translate("Invalid server variable(s) found in the configuration: {0}."), string.Join(", ", invalidServerVars)));
            }
            catch (Exception ex)
            {
                throw new AlfaDataGetterException(string.Format(ExtensionsTr.Tr(APIGErrorMsg.XmlParse), Constants.ConfigName) + ": " + ex.GetCombinedMessageFromAllExceptions());
            }

            // Loaded only after a successful parse, because it is assigned onto the parsed config.
            AlfaXmlObject  mappingConfig = CommonUtils.GetXmlObject(aCntx, Constants.ResourceMappingConfigName);
            config.ServiceResourceMapping = XmlHelper.XmlDeserialize<ServiceResourceMapping>(mappingConfig.XmlDef);

            if (config.APIGatewayConnections is null)
                throw new AlfaDataGetterException(ExtensionsTr.Translate("You must define the XML element 'APIGatewayConnection' in the XML object APIGatewayConfig."));

            // Proxy rules: an empty or whitespace Proxy inherits the root Proxy, the value "None"
            // leaves ActiveProxyInfo unset, and any other value is looked up as a named additional
            // proxy on the root Proxy.
            foreach (var con in config.APIGatewayConnections.APIGatewayConnection)
            {
                if (string.IsNullOrWhiteSpace(con.Proxy))
                {
                    con.ActiveProxyInfo = config.Proxy;
                }
                else if (!con.Proxy.Equals("None"))
                {
                    con.ActiveProxyInfo = config.Proxy.GetAdditionalProxy(con.Proxy);
                }

                // build base path
                con.BasePath = BuildBasePath(con.BasePath);
            }

            // Looks up the database connections for all configured connection names in one call,
            // and the loop below matches the results by name.
            var dbConn = APIGatewayDBConnection.GetDBConnectionByConfigName(config.APIGatewayConnections.APIGatewayConnection.Select(s => s.Name).ToList(), aCntx);

            // Each connection that has a database connection is assigned to CurrentDataConnection
            // in turn, so the last match in XML order wins. A connection with an empty name throws
            // only when the loop reaches it.
            foreach (var con in config.APIGatewayConnections.APIGatewayConnection)
            {
                if (string.IsNullOrWhiteSpace(con.Name))
                    throw new AlfaDataGetterException(ExtensionsTr.Translate("Provide a valid connection name in the XML object 'APIGatewayConfig'."));
                var cn = dbConn.FirstOrDefault(s => s.Connection.Equals(con.Name));
                if (cn != null)
                {
                    config.CurrentDataConnection = con;
                    config.CurrentDataConnection.databaseConnection = cn.REFSTR;
                    config.CurrentDataConnection.databaseConnectionName = cn.Name;
                }
            }

            // The instruction has the form Connection.DataConn1,DataConn2. For example, "Conn.A,B"
            // selects connection Conn and keeps only its data connections named A and B.
            if (!string.IsNullOrWhiteSpace(executionInstructions))
            {
                if (!IsValidExecutionInstruction(config, executionInstructions))
                    throw new AlfaDataGetterException(ExtensionsTr.Translate("Invalid execution instructions."));

                List<string> execInsList = executionInstructions.Split('.').ToList();
                // Reset so that only the connection named in the instruction can become current,
                // discarding the choice made by the earlier loop.
                config.CurrentDataConnection = null;
                foreach (var con in config.APIGatewayConnections.APIGatewayConnection)
                {
                    if (string.IsNullOrWhiteSpace(con.Name))
                        throw new AlfaDataGetterException(ExtensionsTr.Translate("Provide a valid connection name in the execution instruction."));

                    if (execInsList[0].Equals(con.Name))
                    {
                        var cn = dbConn.FirstOrDefault(s => s.Connection.Equals(con.Name));
                        config.CurrentDataConnection = con;
                        // cn can be null here. That case is rejected below by the
                        // databaseConnection check, which runs after the loop.
                        config.CurrentDataConnection.databaseConnection = cn?.REFSTR;
                        config.CurrentDataConnection.databaseConnectionName = cn?.Name;
                    }
                }
                if (config.CurrentDataConnection == null)
                    throw new AlfaDataGetterException(ExtensionsTr.Translate("Invalid execution instruction."));

                if (config.CurrentDataConnection.databaseConnection == null)
                    throw new AlfaDataGetterException(ExtensionsTr.Translate("Define a valid database connection in the execution instruction."));

                // Names must match exactly, including case. The null-conditional chain skips
                // trimming when DataImport, DataConnectivityInfo or DataConnection is missing.
                var lstDataConnections = execInsList[1].Split(',').ToList();
                config.CurrentDataConnection.DataImport?.DataConnectivityInfo?.DataConnection
                                             .RemoveAll(s => !lstDataConnections.Contains(s.Name));
            }
            return config;
        }

        /// <summary>
        /// Trims at most one leading and one trailing slash, then prefixes a single slash. For
        /// example, "api/v1/" becomes "/api/v1" and "/" becomes "/". An empty or whitespace value
        /// falls back to "/rest/apigateway".
        /// </summary>
        private static string BuildBasePath(string basePath)
        {
            if (!string.IsNullOrWhiteSpace(basePath))
            {
                // remove / from prefix
                if (basePath.StartsWith("/"))
                {
                    basePath = basePath.Substring(1);
                }
                // remove / from suffix
                if (basePath.EndsWith("/"))
                {
                    basePath = basePath.Remove(basePath.Length - 1, 1);
                }
                basePath = "/" + basePath;
            }
            else
            {
                basePath = "/rest/apigateway";
            }

            return basePath;
        }

        /// <summary>
        /// Get config for export ( export Interface only )
        /// </summary>
        /// <param name="aCntx"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        /// <exception cref="AlfaSolutionException"></exception>
        /// <exception cref="AlfaDataGetterException"></exception>
        public static APIGatewayConfig GetConfig(IAlfaContext aCntx, bool validate = false)
        {
            List<string> invalidServerVars = new List<string>();
            APIGatewayConfig config;
            AlfaXmlObject configXml = CommonUtils.GetXmlObject(aCntx, "APIGatewayConfig");
            if (configXml is null)
                throw new AlfaSolutionException(string.Format(ExtensionsTr.Translate("The XML object '{0}' cannot be found."), Constants.ConfigName));
            try
            {
                config = AlfaUtils.ApplyServerVarsToXmlObject(aCntx.ModelSource, configXml, invalidServerVars).XmlDeserialize<APIGatewayConfig>();
                if (invalidServerVars.Count > 0)
                    throw new Exception(string.Format(ExtensionsTr.Translate("Invalid server variable(s) found in the configuration: {0}."), string.Join(", ", invalidServerVars)));
            }
            catch (Exception ex)
            {
                throw new AlfaDataGetterException(string.Format(ExtensionsTr.Tr(APIGErrorMsg.XmlParse), Constants.ConfigName) + ": " + ex.GetCombinedMessageFromAllExceptions());
            }

            // Checked before the mapping is loaded here, whereas the import overload loads the
            // mapping first.
            if (config.APIGatewayConnections is null)
                throw new AlfaDataGetterException(ExtensionsTr.Translate("You must define the XML element 'APIGatewayConnection' in the XML object 'APIGatewayConfig'."));

            // load service mapping
            AlfaXmlObject mappingConfig = CommonUtils.GetXmlObject(aCntx, Constants.ResourceMappingConfigName);
            config.ServiceResourceMapping = XmlHelper.XmlDeserialize<ServiceResourceMapping>(mappingConfig.XmlDef);

            foreach (var con in config.APIGatewayConnections.APIGatewayConnection)
            {
                if (string.IsNullOrWhiteSpace(con.Proxy))
                {
                    con.ActiveProxyInfo = config.Proxy;
                }
                else if (!con.Proxy.Equals("None"))
                {
                    con.ActiveProxyInfo = config.Proxy.GetAdditionalProxy(con.Proxy);
                }

                // build base path
                con.BasePath = BuildBasePath(con.BasePath);

            }

            var dbConn = APIGatewayDBConnection.GetDBConnectionByConfigName(config.APIGatewayConnections.APIGatewayConnection.Select(s => s.Name).ToList(), aCntx);

            foreach (var con in config.APIGatewayConnections.APIGatewayConnection)
            {
                if (string.IsNullOrWhiteSpace(con.Name))
                    throw new AlfaDataGetterException(ExtensionsTr.Translate("Provide a valid connection name in the XML object APIGatewayConfig."));
                if (con.AssetTypeMappings is null)
                    throw new AlfaDataGetterException(ExtensionsTr.Translate("Provide a valid asset mapping in the XML object APIGatewayConfig."));

                // Connections without a match keep a null databaseConnection. The export overload
                // attaches the database connection to each matching connection rather than
                // choosing one.
                var cn = dbConn.FirstOrDefault(s => s.Connection.Equals(con.Name));
                if (cn != null)
                {
                    con.databaseConnection = cn.REFSTR;
                    con.databaseConnectionName = cn.Name;

                }
            }

            // dbConn.Count counts database connections found for any configured name. With
            // validate false, a config with none is still returned.
            if (validate && dbConn.Count <= 0)
                throw new AlfaDataGetterException(ExtensionsTr.Translate("Define at least one database connection."));
            return config;
        }

        /// <summary>
        /// Parses the configuration and resolves proxies only. It skips the mapping, base path
        /// normalization and database connection lookup, so BasePath stays as written in the XML.
        /// It returns null when no connection has the given name.
        /// </summary>
        public static APIGatewayConnection GetConnection(IAlfaContext aCntx, string connectionName)
        {
            List<string> invalidServerVars = new List<string>();
            APIGatewayConfig config;
            AlfaXmlObject configXml = CommonUtils.GetXmlObject(aCntx, Constants.ConfigName);
            if (configXml is null)
                throw new AlfaSolutionException(string.Format(ExtensionsTr.Translate("The XML object '{0}' cannot be found."), Constants.ConfigName));
            try
            {
                config = AlfaUtils.ApplyServerVarsToXmlObject(aCntx.ModelSource, configXml, invalidServerVars).XmlDeserialize<APIGatewayConfig>();
                if (invalidServerVars.Count > 0)
                    throw new Exception(string.Format(ExtensionsTr.Translate("Invalid server variable(s) found in the configuration: {0}."), string.Join(", ", invalidServerVars)));
            }
            catch (Exception ex)
            {
                throw new AlfaDataGetterException(string.Format(ExtensionsTr.Tr(APIGErrorMsg.XmlParse), Constants.ConfigName) + ": " + ex.GetCombinedMessageFromAllExceptions());
            }

            if (config.APIGatewayConnections is null)
                throw new AlfaDataGetterException(ExtensionsTr.Translate("You must define the XML element 'APIGatewayConnection' in the XML object APIGatewayConfig."));

            foreach (var con in config.APIGatewayConnections.APIGatewayConnection)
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
            return config.APIGatewayConnections.APIGatewayConnection.FirstOrDefault(con => con.Name.Equals(connectionName));

        }

        /// <summary>
        /// Valid format : "NextGenDemoData.NextGenData"
        /// </summary>
        /// <param name="config"></param>
        /// <param name="executionInstructions"></param>
        /// <returns></returns>
        public static bool IsValidExecutionInstruction(APIGatewayConfig config, string executionInstructions)
        {
            bool retVal = false;
            List<string> execInsList = executionInstructions.Split('.').ToList();
            if (execInsList.Count != 2)
            {
                return retVal;
            }

            retVal = true;
            return retVal;
        }

        #endregion

    }
}
