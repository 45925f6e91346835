/*
 * Defines the XML-serialized Azure DevOps configuration, with its proxy, authentications and named
 * connections, plus the runtime records built from it. AzureDevOpsConfig finds a connection by
 * name, then finds its Authentication through the connection's Authentication attribute. One
 * overload also loads the stored OAuth2 tokens from a database connection object. ADODBConnection
 * holds the property names used to read those stored values and links a database record to its XML
 * connection. ADOExecutionInfo is the JSON payload passed from callers to ADOManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using Newtonsoft.Json;
using Microsoft.OpenApi;
using Briritor.Extensions.Helpers;
using System.Xml.Serialization;
using Briritor.Extensions.APIIntegration;

namespace Briritor.Extensions.AzureDevOpsInterface
{
    [XmlRoot(ElementName = "AzureDevOpsConnection")]
    public class AzureDevOpsConnection
    {
        /// <summary>
        /// XmlSerializer skips XmlIgnore members, so they keep default values after loading and
        /// must be set in code.
        /// </summary>
        [XmlIgnore]
        public ProxyDetail ActiveProxyInfo;
        [XmlIgnore]
        public Authentication Auth;

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "IntegrationType")]
        public IntegrationType IntegrationType { get; set; }
        [XmlAttribute(AttributeName = "InstanceURL")]
        public string InstanceURL { get; set; }
        [XmlAttribute(AttributeName = "Proxy")]
        public string Proxy { get; set; }
        /// <summary>
        /// Holds the Name of an entry in AzureDevOpsConfig.Authentications, which GetAuthentication
        /// uses to link the two.
        /// </summary>
        [XmlAttribute(AttributeName = "Authentication")]
        public string Authentication { get; set; }
        /// <summary>
        /// Stored as text; nothing here converts it to a number.
        /// </summary>
        [XmlAttribute(AttributeName = "Timeout")]
        public string Timeout { get; set; }

        [XmlIgnore]
        public Microsoft.OpenApi.Models.OpenApiDocument OAS { get; set; }
        [XmlIgnore]
        public APIResponseProcess RPXml { get; set; }
        [XmlIgnore]
        public string FileOAS { get; set; }
        [XmlIgnore]
        public string FileResponseProcessXML { get; set; }
    }

    [XmlRoot(ElementName = "AzureDevOpsConnections")]
    public class AzureDevOpsConnections
    {
        [XmlElement(ElementName = "AzureDevOpsConnection")]
        public List<AzureDevOpsConnection> AzureDevOpsConnection { get; set; }
    }

    [XmlRoot(ElementName = "AzureDevOpsConfig")]
    public class AzureDevOpsConfig
    {
        [XmlElement(ElementName = "Proxy")]
        public ProxyInfo Proxy { get; set; }

        [XmlElement(ElementName = "Authentications")]
        public Authentications Authentications { get; set; }

        [XmlElement(ElementName = "AzureDevOpsConnections")]
        public AzureDevOpsConnections AzureDevOpsConnections { get; set; }

        /// <summary>
        /// Both lookups use exact, case-sensitive Equals. An unknown connection name throws when
        /// connection.Authentication is read, and an unmatched authentication name returns null.
        /// </summary>
        public Authentication GetAuthentication(string connectionName)
        {
            var connection = this.AzureDevOpsConnections.AzureDevOpsConnection.FirstOrDefault(s => s.Name.Equals(connectionName));

            var auth = this.Authentications.Authentication.FirstOrDefault(s => s.Name.Equals(connection.Authentication));

            return auth;
        }

        /// <summary>
        /// Does the same lookup, then sets RefreshToken and AccessToken on the returned
        /// Authentication. The values are read from the object at dbConRef under the
        /// ADODBConnection property names.
        /// </summary>
        public Authentication GetAuthentication(IAlfaContext aCntx, string connectionName, AlfaReference dbConRef)
        {
            var connection = this.AzureDevOpsConnections.AzureDevOpsConnection.FirstOrDefault(s => s.Name.Equals(connectionName));

            var auth = this.Authentications.Authentication.FirstOrDefault(s => s.Name.Equals(connection.Authentication));

            auth.RefreshToken = aCntx.GetStrValue(dbConRef, ADODBConnection.pOAuth2RefreshToken);
            auth.AccessToken = aCntx.GetStrValue(dbConRef, ADODBConnection.pOAuth2Token);

            return auth;
        }

        public AzureDevOpsConnection GetConnectionByName(string connectionName)
        {
            return this.AzureDevOpsConnections.AzureDevOpsConnection.FirstOrDefault(s => s.Name.Equals(connectionName));
        }
    }

    public class ADODBConnection
    {
        /// <summary>
        /// Property names on the platform's database-connection object, passed to GetStrValue to
        /// read the stored values.
        /// </summary>
        public const string pName = "Name";
        public const string pConnection = "Connection";
        public const string pOrganization = "Organization";
        public const string pOAuth2RefreshToken = "OAuth2RefreshToken";
        public const string pOAuth2Token = "OAuth2Token";
        public const string pExpires_In = "Expires_In";
        public const string pLastTokenUpdate = "LastTokenUpdate";

        public string ID;
        public string REFSTR;
        public AlfaReference Reference;
        public string Name;
        public string Connection;
        public string Staus;
        public string Description;

        public string Organization;
        public string OAuth2RefreshToken;
        public string OAuth2Token;
        public int Expires_In;
        public DateTime LastTokenUpdate;

        /// <summary>
        /// Links the database record to its XML connection, whose Auth, InstanceURL and file paths
        /// ADOManager reads when it builds requests.
        /// </summary>
        public AzureDevOpsConnection XMLConnection;
    }



    // ADO

    public class ADOExecutionInfo
    {
        public string Connection { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// When ImportData finds no active connection, this name goes into its error message.
        /// SyncProjects fills it, and DBConReference, from the active connection.
        /// </summary>
        public string DatabaseConnection { get; set; }

        public AlfaReference DBConReference { get; set; }

        /// <summary>
        /// Carries ResourceList for requests and ExportResourceList for report mappings.
        /// </summary>
        public APIExecInfo APIExecInfo { get; set; }
    }

    internal class ADOModels
    {
    }
}
