/*
 * Root object of the CentraSite integration settings, deserialized from the model's
 * CentraSiteManager XML object after the server variables in it are resolved. GetConfig drives the
 * load. The two lookups then pick a Connection either by its own name or by the name of its
 * attached database connection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.CentraSiteInterface.Data;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.CentraSiteInterface
{
    public class CentraSiteConfig
    {
        [XmlElement("Connection")]
        public List<Connection> Connections { get; set; }

        [XmlElement("Proxy")]
        public ProxyInfo proxy;

        public Connection aConnection;

        [XmlElement("MaxThreadCount")]
        public int MaxThreadCount;

        /// <summary>
        /// Has no serialization attribute, so XmlSerializer reads it from a child element of the
        /// same name.
        /// </summary>
        public bool MultipleInstance;

        [XmlAttribute]
        public string InstanceSeperatingOrgProperty { get; set;}
        
        public string InstanceSeperatingOrgPropertyTechName { get; set; }

        public Connection getConnection(string connectionName)
        {
            var Connections = this.Connections;
            if (Connections == null) return null;
            // Uses First, so an unknown name throws InvalidOperationException, while
            // getConnectionByDB returns null when nothing matches.
            return Connections.First(s => s.Name.Equals(connectionName));
        }
        
        public Connection getConnectionByDB(string connectionName)
        {
            var Connections = this.Connections;
            if (Connections == null) return null;
            return Connections.FirstOrDefault(s => s.csDBCon.Name.Equals(connectionName));
        }

        /// <summary>
        /// This method is to read the configuration for the communication with centraSite web application. The central configration XmlObject is defined as "CentraSiteManager".
        /// </summary>
        /// <param name="aCntx">The briritor context. It is used to get the configuration for centraSite from the Briritor model.</param>
        /// <returns>CentraSiteConfig</returns>
        public static CentraSiteConfig GetConfig(IAlfaContext aCntx)
        {
            List<string> invalidVars = new List<string>();

            try
            {
                // Runs before the XML object is read; any value it returns is not kept here.
                CentraSiteDBConnection.GetAllCetraSiteDBConnections(aCntx);
               
                // Get the communication configuration for CentraSite and deserialize it to create the CentraSiteConfig object.
                AlfaXmlObject aObj = CommonUtils.GetXmlObject(aCntx, "CentraSiteManager");
                if (aObj == null)
                {
                    throw new AlfaSolutionException(ExtensionsTr.Translate("The XML object CentraSiteManager cannot be found."));
                }

                // Collects the names of unresolved server variables in invalidVars; the check
                // below turns any of them into one error that lists all the names.
                string output = AlfaUtils.ApplyServerVarsToXmlObject(aCntx.ModelSource, aObj, invalidVars);

                if (invalidVars.Count > 0)
                {
                    throw new System.Exception(string.Format(ExtensionsTr.Translate("Invalid server variable(s) found in the configuration: {0}."), string.Join(", ", invalidVars)));
                }

                // Deserializes the substituted text rather than the raw XML object, so resolved
                // variable values end up in the config.
                return XmlHelper.XmlDeserialize<CentraSiteConfig>(output);
            }
            catch (System.Exception e)
            {
                // Every failure above, including the missing-object and invalid-variable errors,
                // is rewrapped here with the combined messages of the exception chain.
                throw new AlfaSolutionException(ExtensionsTr.Translate("Error while parsing the XML object CentraSiteConfig: " + e.GetCombinedMessageFromAllExceptions()));
            }
        }
    }
}
