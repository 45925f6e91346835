/*
 * Loads the Apptio XML configuration when the object is built and answers setting queries from it.
 * The XML is fetched by name, its server variables are expanded, and the result is deserialized
 * into an ApptioConfig. The two-argument constructor then picks one DataTransferMapping by name.
 * The proxy, re-poll, thread-count and page-size getters read that mapping and fall back to
 * defaults when it or its section is absent. Order matters: ReadConfigurationFile must run first,
 * because ReadServiceConnectionInfo walks the list it deserialized. Any load or parse failure
 * surfaces as an exception from the constructor.
 */
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.Apptio
{
    /// <summary>
    /// Class to handle all operation related to configuration information.
    /// </summary>
    public class ApptioConfigHandler
    {
        /// <summary>
        /// Context used to fetch the XML object and to reach ModelSource for server-variable
        /// expansion.
        /// </summary>
        IAlfaContext _anCntx;
        /// <summary>
        /// Whole deserialized configuration, set once by ReadConfigurationFile.
        /// </summary>
        ApptioConfig _anApptioConfig;
        /// <summary>
        /// Mapping chosen by name, or null when no name was given or none matched; every getter
        /// below treats null as "use defaults".
        /// </summary>
        DataTransferMapping _anDataTransferMapping;

        /// <summary>
        /// Returned when the import section is missing or MaxThreadCount is zero or negative.
        /// </summary>
        private const int DefaultThreadCount=4;
        /// <summary>
        /// Returned when the import section is missing or PageSize is zero or negative.
        /// </summary>
        private const int DefaultPageSize = 50;

        /// <summary>
        /// Returns the datatransfermapping details for selected path         
        /// </summary>
        public DataTransferMapping DataTransferMap
        {
            get
            {
                return _anDataTransferMapping;
            }
            // Replacing the mapping changes what the proxy, re-poll, thread-count and page-size
            // getters return afterwards.
            set
            {
                _anDataTransferMapping = value;
            }
        }

        /// <summary>
        /// Constructor to be used when DataTransferMapping is not needed.
        /// </summary>
        /// <param name="anCntx">Alfaconext</param>
        public ApptioConfigHandler(IAlfaContext anCntx)
        {
            this._anCntx = anCntx;
            this.ReadConfigurationFile();
        }

        /// <summary>
        /// Constructor to be used when DataTransferMapping is needed.
        /// </summary>
        /// <param name="anCntx">Alfaconext</param>
        public ApptioConfigHandler(IAlfaContext anCntx, string sDataTransferMapName)
        {
            this._anCntx = anCntx;
            this.ReadConfigurationFile();
            // If no mapping name matches, _anDataTransferMapping stays null and all mapping-based
            // getters return their defaults.
            this.ReadServiceConnectionInfo(sDataTransferMapName);
        }

        /// <summary>
        /// Get the proxy information
        /// </summary>
        public AdditionalProxyInfo GetProxInfo()
        {
            // Without a Proxy element the result is null, even when the mapping names a proxy.
            if (this._anApptioConfig.Proxy != null)
            {
                // A non-blank main proxy URL takes priority over any proxy named by the mapping.
                if (!string.IsNullOrWhiteSpace(this._anApptioConfig.Proxy.Url))
                {
                    return new AdditionalProxyInfo(this._anApptioConfig.Proxy, "ProxyMain");
                }
                else if (!string.IsNullOrWhiteSpace(this._anDataTransferMapping?.ServiceConnectionDetails.Proxy))
                {
                    // The mapping's proxy string is passed to GetAdditionalProxy to pick that
                    // entry from the proxy configuration.
                    return this._anApptioConfig.Proxy.GetAdditionalProxy(this._anDataTransferMapping.ServiceConnectionDetails.Proxy);
                }
            }
            return null;
        }

        /// <summary>
        /// Get the mapping information
        /// </summary>
        public AlfaStrArray GetDataTransferMappings()
        {
            AlfaStrArray lstDataTransfers = new AlfaStrArray();
            if (this._anApptioConfig == null)
            {
                return lstDataTransfers;
            }

            if (this._anApptioConfig.DataTransferMappings?.lstDataTransferMapping == null || this._anApptioConfig.DataTransferMappings.lstDataTransferMapping.Count <= 0)
            {
                return lstDataTransfers;
            }
            // Names come back in configuration order; duplicates are kept.
            this._anApptioConfig.DataTransferMappings.lstDataTransferMapping.ForEach(anDataTransferMap => { lstDataTransfers.Add(anDataTransferMap.Name); });
            return lstDataTransfers;
        }

        /// <summary>
        /// Return Re-poll time information from config.
        /// </summary>
        public int GetRePollTiming()
        {
            // Unlike the thread-count and page-size getters, a configured zero or negative value
            // is not replaced here; it is returned as is.
            if (this._anDataTransferMapping == null || this._anDataTransferMapping?.ExportSetting == null)
            {
                return 5;
            }
            return this._anDataTransferMapping.ExportSetting.TimeInMinutesToGetStatus;
        }

        /// <summary>
        /// Gets the import thread count
        /// </summary>
        public int GetImportThreadCount()
        {
            //Get the thread Count from Config            
            if (this._anDataTransferMapping == null || this._anDataTransferMapping?.ImprtSetting == null)
            {
                return DefaultThreadCount;
            }
            else
            {
                // Example: MaxThreadCount 0 returns 4, and MaxThreadCount 8 returns 8.
                if (this._anDataTransferMapping.ImprtSetting.MaxThreadCount <= 0)
                {
                    return DefaultThreadCount;
                }
                else
                {
                    return this._anDataTransferMapping.ImprtSetting.MaxThreadCount;
                }
            }

        }
        /// <summary>
        /// Gets the import thread page size
        /// </summary>
        public int GetImportPageSize()
        {
            //Get the page size from Config            
            if (this._anDataTransferMapping == null || this._anDataTransferMapping?.ImprtSetting == null)
            {
                return DefaultPageSize;
            }
            else
            {
                // Example: PageSize -1 returns 50, and PageSize 200 returns 200.
                if (this._anDataTransferMapping.ImprtSetting.PageSize <= 0)
                {
                    return DefaultPageSize;
                }
                else
                {
                    return this._anDataTransferMapping.ImprtSetting.PageSize;
                }
            }

        }

        private void ReadServiceConnectionInfo(string sDataTransferMapName)
        {
            if (this._anApptioConfig.DataTransferMappings?.lstDataTransferMapping == null || this._anApptioConfig.DataTransferMappings.lstDataTransferMapping.Count <= 0)
            {
                return;
            }
            // The loop does not stop at the first match, so if two names differ only in case (say
            // "Sales" and "SALES"), the later one wins.
            foreach (var anDataTransferMap in this._anApptioConfig.DataTransferMappings.lstDataTransferMapping)
            {
                if (string.Equals(anDataTransferMap.Name, sDataTransferMapName, StringComparison.OrdinalIgnoreCase))
                {
                    this._anDataTransferMapping = anDataTransferMap;
                }

            }
        }

        /// <summary>
        /// Read the configuration information.
        /// </summary>
        private void ReadConfigurationFile()
        {
            // Filled by ApplyServerVarsToXmlObject with the variables it could not expand.
            List<string> anNotReplacedVariables = new List<string>();

            //Read configuration file
            AlfaXmlObject anXMLObject = CommonUtils.GetXmlObject(this._anCntx, ApptioConstants.ConfigName);
            string sMessage = string.Empty;
            // Thrown outside the try block, so it reaches the caller as AlfaSolutionException
            // rather than being rewrapped.
            if (anXMLObject == null)
            {
                sMessage = string.Format(ExtensionsTr.Tr(ApptioCommon.msgInvalidXMLObject), ApptioConstants.ConfigName);
                throw new AlfaSolutionException(sMessage);
            }

            try
            {
                //Replace variables with corresponding value
                string sDocument = AlfaUtils.ApplyServerVarsToXmlObject(this._anCntx.ModelSource, anXMLObject, anNotReplacedVariables, false);

                //Deserialize XML to object
                this._anApptioConfig = sDocument.XmlDeserialize<ApptioConfig>();

                // throw an exception if a xml element has server vars that were not expanded
                if (anNotReplacedVariables.Count > 0)
                {
                    sMessage = string.Format(ExtensionsTr.Tr(ApptioCommon.msgInvalidServerVariables), string.Join(", ", anNotReplacedVariables));
                    // This throw happens inside the try, so the catch below rewraps it. By that
                    // point _anApptioConfig has already been assigned, even though construction
                    // fails.
                    throw new Exception(sMessage);
                }

            }
            catch (Exception ex)
            {
                //If any exception occurs, throw it here.
                sMessage = string.Format(ExtensionsTr.Tr(ApptioCommon.msgErrorParsingXMLObject), ApptioConstants.ConfigName) + ex.GetCombinedMessageFromAllExceptions();

                // Every failure inside the try, including deserialization errors, becomes an
                // AlfaDataGetterException. Its message is the parse-error prefix followed by the
                // combined messages of the exception chain.
                throw new AlfaDataGetterException(sMessage);
            }

            //If any message is there, log it.
            if (!string.IsNullOrWhiteSpace(sMessage))
            {
                FileHelper.WriteToLogHelper(sMessage, LogSubjects.Settings, LogHelperType.Error);
            }
        }
    }
}
