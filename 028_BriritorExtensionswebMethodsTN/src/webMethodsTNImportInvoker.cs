using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.webMethodsTN
{
    /// <summary>
    /// Reads the webMethods Trading Networks configuration (XML object webMethodsTNConfig).
    /// </summary>
    public static class webMethodsTNImportInvoker
    {
        public const string CONFIG_NAME = "webMethodsTNConfig";

        /// <summary>
        /// The whole configuration; with bApplyServerVars the server variables are replaced first
        /// and an unknown one is refused. A missing configuration object is refused.
        /// </summary>
        public static webMethodsTNConfig GetConfigFromContext(IAlfaContext aCntx, bool bApplyServerVars)
        {
            AlfaXmlObject xmlObject = CommonUtils.GetXmlObject(aCntx, CONFIG_NAME);
            if (xmlObject == null)
                throw new AlfaDataGetterException(string.Format(ExtensionsTr.Translate("The configuration {0} has not been found.", true), CONFIG_NAME));

            string xml = xmlObject.XmlDef;
            if (bApplyServerVars)
            {
                List<string> errorVars = new List<string>();
                xml = AlfaUtils.ApplyServerVarsToXmlObject(aCntx.ModelSource, xmlObject, errorVars);
                if (errorVars.Count > 0)
                    throw new AlfaDataGetterException(string.Format(ExtensionsTr.Translate("Undefined server variables in {0}: {1}", true), CONFIG_NAME, string.Join(", ", errorVars)));
            }
            return XmlHelper.Deserialize<webMethodsTNConfig>(xml);
        }

        /// <summary>
        /// The configuration (server variables replaced) with CurrentDataConnection set to the
        /// connection that the execution instructions "Connection.DataConnection1,DataConnection2"
        /// name; a connection that is not configured is refused.
        /// </summary>
        public static webMethodsTNConfig GetConfigFromContext(IAlfaContext aCntx, string sExecInstructions)
        {
            webMethodsTNConfig config = GetConfigFromContext(aCntx, true);
            string sConnection = (sExecInstructions ?? "").Split('.')[0];
            config.CurrentDataConnection = config.wMTNConnections?.wMTNConnection?.FirstOrDefault(c => string.Equals(c.Name, sConnection, StringComparison.OrdinalIgnoreCase));
            if (config.CurrentDataConnection == null)
                throw new AlfaDataGetterException(string.Format(ExtensionsTr.Translate("The connection {0} is not configured.", true), sConnection));
            return config;
        }
    }
}
