using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.ARISDataGetter
{
    /// <summary>
    /// Class containing details of fetching DB details
    /// </summary>
    public class ARISDBDetailsFetch
    {
        private string _DirPath;
        private ADIF_LogWriter _LogWriter;
        private AlfaHttpClient _oAnClient;
        private List<int> lstApplicableChangeLists;
        private Dictionary<string, string> dtMethodFilterDetails;

        /// <summary>
        /// Constructor for ARIS DB Details Fetch Class
        /// </summary>
        /// <param name="sDirPath">Directory Path for saving json.</param>
        /// <param name="logWriter">Log Writer</param>
        /// <param name="oAnClient">HTTP Client</param>
        public ARISDBDetailsFetch(string sDirPath, ADIF_LogWriter logWriter, AlfaHttpClient oAnClient)
        {
            _DirPath = sDirPath;
            _LogWriter = logWriter;
            _oAnClient = oAnClient;
        }

        /// <summary>
        /// Function to Get DB Details
        /// </summary>
        /// <param name="oArisApiConfig">ARIS API Configuration</param>
        /// <returns></returns>
        public bool GetDBDetails(ARISSvcConnection oArisApiConfig)
        {
            // Check for the time taken to read all method filters.
            DateTime dtCheck = DateTime.UtcNow;
            bool bResult = true;
            // Both collections are recreated on every call, so results from a previous call never
            // carry over.
            dtMethodFilterDetails = new Dictionary<string, string>();
            lstApplicableChangeLists = new List<int>();
            int iAPICallCount = 0;
            try
            {
                // Get while populating the dictionary
                oArisApiConfig.Languages?.GetAsArray()?.ToList()?.ForEach(item =>
                {
                    // The shared client's language header is switched for each language before the
                    // request, and the same filter endpoint is called once per language.
                    _oAnClient.AddHeader(BriritorARISConstants._HTTPHEADER_AcceptLanguage, item);
                    System.Threading.Tasks.Task<string> oTask = _oAnClient.GetTask(oArisApiConfig.APIBaseURL + BriritorARISConstants._APIVersion + oArisApiConfig.MethodFilters);
                    // Each request is waited on synchronously, so languages are fetched one after
                    // another.
                    oTask.Wait();
                    iAPICallCount++;
                    AlfaLogger.WriteVerboseModeLog(oTask.Result);
                    //Read Method Filter Details
                    List<object> lstMethodFilters = JsonHelper.ConverttoList(oTask.Result);

                    if (lstMethodFilters?.Count > 0)
                    {
                        lstApplicableChangeLists.AddRange(ReadChangeListNumbers(lstMethodFilters));
                        lstMethodFilters.ForEach(item =>
                        {
                            Dictionary<string, object> dtFilter = JsonHelper.ConverttoDictionary(item);

                            string sFilterName = JsonHelper.GetValueFromDictionary(dtFilter, BriritorARISConstants._Name, null).ToString();
                            string sFilterGUID = JsonHelper.GetValueFromDictionary(dtFilter, BriritorARISConstants._Guid, null).ToString();
                            // Filters are keyed by name, so when several languages return the same
                            // name, the GUID from the first language read is kept.
                            if (!dtMethodFilterDetails.ContainsKey(sFilterName))
                                dtMethodFilterDetails.Add(sFilterName, sFilterGUID);

                        });
                    }
                });
                TimeSpan dtTime = DateTime.UtcNow.Subtract(dtCheck);
                // The timing covers every language request together, for example 3 languages at 2
                // seconds each gives about 6 seconds.
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("Time to read the complete database filters: {0} seconds"), dtTime.TotalSeconds), _LogWriter, AlfaLogEntryType.INFO);
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("API calls made to fetch database details: {0}"), iAPICallCount), _LogWriter, AlfaLogEntryType.INFO);

                // Save the Method Filters to a file if Verbose mode is enabled.
                SaveMethodFilterInfoToFile(dtMethodFilterDetails);
            }
            catch (Exception ex)
            {
                // Write error to log file
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("Error while fetching database details: {0}"), ex.GetCombinedMessageFromAllExceptions()), _LogWriter, AlfaLogEntryType.ERROR);
                bResult = false;
            }
            // The header is reset after the try and catch, so the client goes back to the default
            // language even after a failure.
            _oAnClient.AddHeader(BriritorARISConstants._HTTPHEADER_AcceptLanguage, BriritorARISConstants._Default_AcceptLanguage);
            return bResult;
        }

        /// <summary>
        /// Function to get methodfilter ID from Name
        /// </summary>
        /// <param name="sMethodFilterName">Method Filter Name</param>
        /// <returns>Method Filter ID</returns>
        public string GetMethodFilterID(string sMethodFilterName)
        {
            string sMethodFilterID = string.Empty;
            if (dtMethodFilterDetails == null || dtMethodFilterDetails.Count <= 0)
                return sMethodFilterID;
            // The lookup ignores case, and an unknown name gives null rather than the empty
            // string.
            sMethodFilterID = dtMethodFilterDetails.FirstOrDefault(item => string.Equals(item.Key, sMethodFilterName, StringComparison.OrdinalIgnoreCase)).Value;

            return sMethodFilterID;
        }

        /// <summary>
        /// Check if the change list present in current session or not.
        /// </summary>
        /// <param name="iUserChangeListNumber">Change list number</param>
        /// <returns>False if the change list is not found in the current session. True if found.</returns>
        public bool CheckForChangeListNumber(int iUserChangeListNumber)
        {
            // Zero or negative numbers are always accepted without looking at the list.
            if (iUserChangeListNumber <= 0)
                return true;
            // This list is filled from the method filters read in GetDBDetails; calling this before
            // GetDBDetails would throw.
            if (lstApplicableChangeLists.Count > 0 && lstApplicableChangeLists.Contains(iUserChangeListNumber))
                return true;
            return false;
        }

        /// <summary>
        /// Save Method Filter Information in a file if Verbose mode enabled
        /// </summary>
        /// <param name="dtMethodFilterDetails">Method Filter Details</param>
        private void SaveMethodFilterInfoToFile(Dictionary<string, string> dtMethodFilterDetails)
        {
            // The file is written when verbose mode is on or when no log writer is set.
            if (_LogWriter?.IsVerboseMode == false)
                return;
            // The directory path is joined by plain concatenation, so it must already end with a
            // separator.
            FileHelper.WriteStringToFile(JsonHelper.SerializeObject(dtMethodFilterDetails), _DirPath + "AllMethodFilterInfo.json");
        }

        /// <summary>
        /// Function to read change lists
        /// </summary>
        /// <param name="lstMethodFilters">Method filter details</param>
        /// <returns></returns>
        private List<int> ReadChangeListNumbers(List<object> lstMethodFilters)
        {
            List<int> lstChangelist = new List<int>();
            lstMethodFilters.ForEach(item =>
            {
                int iChangeListNumber;
                // Entries whose change list value does not parse as an integer are skipped.
                if (int.TryParse(JsonHelper.GetValueFromDictionary(JsonHelper.ConverttoDictionary(item), BriritorARISConstants._ChangelistNumber, null)?.ToString(), out iChangeListNumber))
                    lstChangelist.Add(iChangeListNumber);
            });

            return lstChangelist;
        }
    }
}
