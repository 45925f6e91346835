using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using AlfaCore;
using QuanoLix;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    /// <summary>
    /// The Cumulocity configuration (XML object CumulocityConfig): the tenants to read and, per
    /// tenant, the data connections with their inventory filters.
    /// </summary>
    [XmlRoot(ElementName = "CumulocityConfig")]
    public class CumulocityConfig
    {
        [XmlElement("CumulocityConnection")]
        public List<CumulocityConnection> CumulocityConnection { get; set; } = new List<CumulocityConnection>();

        /// <summary>
        /// When set, only the objects changed since the scheme's last successful run are read.
        /// </summary>
        [XmlAttribute(AttributeName = "CheckNetChange")]
        public bool checkNetChange { get; set; }

        /// <summary>
        /// Date of the last successful run (set at run time when checkNetChange is on).
        /// </summary>
        [XmlIgnore]
        public string dtNetChange { get; set; }

        /// <summary>
        /// The whole configuration, with the server variables replaced; an unknown server variable
        /// or a missing configuration object is refused.
        /// </summary>
        public static CumulocityConfig GetConfig(IAlfaContext aCntx)
        {
            AlfaXmlObject xmlObject = CommonUtils.GetXmlObject(aCntx, BriritorCumulocityContants.c8yConfigName);
            if (xmlObject == null)
                throw new AlfaDataGetterException(string.Format(ExtensionsTr.Translate("The configuration {0} has not been found.", true), BriritorCumulocityContants.c8yConfigName));

            List<string> errorVars = new List<string>();
            string xml = AlfaUtils.ApplyServerVarsToXmlObject(aCntx.ModelSource, xmlObject, errorVars);
            if (errorVars.Count > 0)
                throw new AlfaDataGetterException(string.Format(ExtensionsTr.Translate("Undefined server variables in {0}: {1}", true), BriritorCumulocityContants.c8yConfigName, string.Join(", ", errorVars)));

            return XmlHelper.Deserialize<CumulocityConfig>(xml);
        }

        /// <summary>
        /// The configuration narrowed to what the execution instructions select:
        /// "Connection.DataConnection1,DataConnection2" keeps that connection with those data
        /// connections only.
        /// </summary>
        public static CumulocityConfig GetConfig(IAlfaContext aCntx, string sExecInstruction)
        {
            CumulocityConfig config = GetConfig(aCntx);
            int iDot = sExecInstruction.IndexOf('.');
            string sConnection = iDot < 0 ? sExecInstruction : sExecInstruction.Substring(0, iDot);
            List<string> dataConnections = iDot < 0 ? new List<string>() : sExecInstruction.Substring(iDot + 1).Split(',').Select(s => s.Trim()).ToList();

            CumulocityConnection connection = config.CumulocityConnection.FirstOrDefault(c => string.Equals(c.Name, sConnection, StringComparison.OrdinalIgnoreCase));
            if (connection == null)
                throw new AlfaDataGetterException(string.Format(ExtensionsTr.Translate("The connection {0} is not configured.", true), sConnection));

            if (dataConnections.Count > 0)
                connection.DataConnectivityInfo.DataConnection = connection.DataConnectivityInfo.DataConnection
                    .Where(d => dataConnections.Contains(d.Name, StringComparer.OrdinalIgnoreCase)).ToList();

            config.CumulocityConnection = new List<CumulocityConnection> { connection };
            return config;
        }
    }
}
