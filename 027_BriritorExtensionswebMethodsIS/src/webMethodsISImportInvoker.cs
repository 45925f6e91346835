using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.webMethodsIS
{
    /// <summary>
    /// Reads the webMethods Integration Server configuration (XML object webMethodsISConfig).
    /// </summary>
    public static class webMethodsISImportInvoker
    {
        public const string CONFIG_NAME = "webMethodsISConfig";

        /// <summary>
        /// The whole configuration; with bApplyServerVars the server variables are replaced first
        /// and an unknown one is refused. A missing configuration object is refused.
        /// </summary>
        public static webMethodsISConfig GetConfigFromContext(IAlfaContext aCntx, bool bApplyServerVars)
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
            return XmlHelper.Deserialize<webMethodsISConfig>(xml);
        }
    }
}
