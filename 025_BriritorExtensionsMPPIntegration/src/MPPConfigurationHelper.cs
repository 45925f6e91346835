/*
 * Loads the MicrosoftProjectPlanConfig XML object once per helper instance, substitutes server
 * variables into it, deserializes it into MppExtensionConfig and hands out its sections through
 * four getters. Each getter triggers the read only while the cached configuration is null. So a
 * missing XML object is looked up again on every call, and a failed read leaves nothing cached for
 * the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.MPPIntegration;
using Newtonsoft.Json;

namespace Briritor.Extensions.MPPIntegration
{
    public class MPPConfigurationHelper
    {
        private readonly IAlfaContext _Cntx;
        /// <summary>
        /// Cached configuration, null until a read succeeds. ReadMPPConfig assigns it itself, and
        /// the getters then assign its return value again.
        /// </summary>
        private MppExtensionConfig _mppExtConfig;

        public MPPConfigurationHelper(IAlfaContext Cntx)
        {
            _Cntx = Cntx;
        }

        public DataTypeMappings GetDataTypeMappings()
        {
            // Returns null rather than throwing when the XML object does not exist.
            _mppExtConfig = _mppExtConfig ?? ReadMPPConfig();
            return _mppExtConfig?.DataTypeMappinglst;
        }

        public ResourceMatchOptions GetResourceMatchOptions()
        {
            _mppExtConfig = _mppExtConfig ?? ReadMPPConfig();
            return _mppExtConfig?.ResourceMatchOptions;
        }

        public DataConnections GetDataConnections()
        {
            _mppExtConfig = _mppExtConfig ?? ReadMPPConfig();
            return _mppExtConfig?.DataConnectionMappings;
        }

        public ProxyInfo GetProxies()
        {
            _mppExtConfig = _mppExtConfig ?? ReadMPPConfig();
            return _mppExtConfig?.Proxy;
        }

        /// <summary>
        /// Any failure, including the server variable check below, is rethrown as a single
        /// exception whose message combines the messages of the whole exception chain.
        /// </summary>
        private MppExtensionConfig ReadMPPConfig()
        {
            try
            {
                AlfaXmlObject oMppXmlExpObj = CommonUtils.GetXmlObject(_Cntx, MPPIntegrationConstants.MppConfigXml);
                if (oMppXmlExpObj == null)
                {
                    return null;
                }

                // Receives the server variables that could not be applied; the text returned
                // alongside is the XML with the variables substituted.
                var lstErrorsServerVars = new List<string>();
                var sXmlContent = AlfaUtils
                    .ApplyServerVarsToXmlObject(_Cntx.ModelSource, oMppXmlExpObj, lstErrorsServerVars);
                _mppExtConfig = XmlHelper.Deserialize<MppExtensionConfig>(sXmlContent);
                // Raised after deserializing; _mppExtConfig is cleared before the exception is
                // thrown, so later calls read the configuration again and report the error again.
                if (lstErrorsServerVars.Count > 0)
                {
                    _mppExtConfig = null;
                    throw new Exception(
                        string.Format(ExtensionsTr.Translate("Invalid server variable(s) found in the configuration: {0}."),
                            string.Join(", ", lstErrorsServerVars)));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(ExtensionsTr.Translate("Error while reading configuration {0}."),
                    ex.GetCombinedMessageFromAllExceptions()));
            }

            return _mppExtConfig;
        }
    }
}
