using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using PrideRen;
using Briritor.Extensions.APIIntegration;
using Briritor.Extensions.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;

namespace Briritor.Extensions.Apptio
{
    [AlfaClass("ADIF_ExportHandler")]
    public class Apptio_ADIFExportHandler : AlfaExecutable
    {
        #region Eventhandlers
        [AlfaMethod("ADIF_ExportHandler", "OnProcess")]
        public void OnProcessEntry(ADIF_Export anExportSet, ADIF_ExportEntry anEntry)
        {
            // Validate if valid entry is available to process
            if (anEntry == null || string.IsNullOrWhiteSpace(anEntry.ExecutionInstructions))
                return;
            // Set start time to calculate total execution time
            DateTime oStartTime = DateTime.UtcNow;
            // Get Temp folder path
            string sTempPath = anExportSet.TempDir;
            // Deserialize XML to uploadAdifInfo
            AdifExecutionInfo anExecInfo = XmlSerializableUtils.DeserializeFromXml<AdifExecutionInfo>(anEntry.ExecutionInstructions);
            // Get AlfaReport name
            string sSelAlfaReport = anExecInfo.SelAlfaReport;
            // Create empty instance of AlfaReport to populate from XML
            AlfaReport anReport = new AlfaReport();
            // Validate if AlfaReport was successfully de-serialized
            if (!XmlSerializableUtils.ReadXml(anReport, anReport.XmlElementTag, sSelAlfaReport))
            {
                // Processing continues after this failure with the empty report instance.
                FileHelper.WriteToLogHelper("Error in reading Alfareport from execution instruction", LogSubjects.None, LogHelperType.Info);
            }
            // Get AlfaReport user arguments
            NameValueCollection aUserArgs = GetReportUserArguments(anExecInfo.NetChangeParameter, anEntry);
            // Get AlfaReport data
            AlfaDataSet anReportDataSet = AlfaReportExtensions.GetReportValueDataSet(Cntx, anReport, aUserArgs, 60000);
            // Prepare file name to be exported to Apptio
            string sFileNameBase = sTempPath + anEntry.Name + "_{0}_req.json";
            // Create json export file
            Dictionary<string, string> dtFileNames = CreateExportFile(anReportDataSet, anExecInfo, sFileNameBase, anEntry.Name);
            // Zero files happens when no row had a matching time period or the table columns are
            // missing; nothing is uploaded then.
            if (dtFileNames.Count <= 0)
            {
                FileHelper.WriteLogs(ExtensionsTr.Tr(ApptioCommon.msgExportFileCreation), anExportSet.LogWriter, AlfaLogEntryType.ERROR, null);
                return;
            }
            // Upload to apptio models through API
            string sConsoleText = ExtensionsTr.Tr(ApptioCommon.msgUploadStatus);
            // Files are uploaded one after another in dictionary order; one result is returned per
            // file.
            var lstExportRes = PerformUploadOperation(dtFileNames, anExecInfo);
            lstExportRes.ForEach(item =>
            {
                // Failed uploads are logged and skipped here, but they are still passed on to
                // event creation, which ignores them since only InProgress statuses schedule a
                // check.
                if (!string.IsNullOrWhiteSpace(item.ErrorResponse))
                {
                    FileHelper.WriteLogs(item.ErrorResponse, anExportSet.LogWriter, AlfaLogEntryType.ERROR, null);
                    return;
                }
                FileHelper.WriteLogs(string.Format(sConsoleText, item.MultipartUploadProcessId, item.Statuscode, item.MultipartCalcStatusSessionId),
                                     anExportSet.LogWriter, AlfaLogEntryType.INFO, null);
                FileHelper.WriteToLogHelper(JsonUtils.SerializeObject(item, false, false));
            });
            // Raise event to receive status of Apptio models while execution + record logs
            CreateApptioExportEvent(lstExportRes, anExecInfo.anApptioTable.dbConRef, anExportSet.LogWriter);
            // Print total execution time
            TimeSpan diff = DateTime.UtcNow.Subtract(oStartTime);
            // Measured in UTC from the start of processing, so it includes report retrieval, file
            // creation, upload and event scheduling.
            FileHelper.WriteToLogHelper($"{anEntry.Name} executed in {diff.TotalSeconds} seconds.");
        }
        #endregion

        #region Methods
        private NameValueCollection GetReportUserArguments(string sNetChangeField, ADIF_ExportEntry anEntry)
        {
            // A null collection means the report runs without a net-change argument.
            NameValueCollection arguments = null;
            // If netchange isn't enabled continue
            if (string.IsNullOrWhiteSpace(sNetChangeField))
                return arguments;
            // Get last run time
            string ifChanged = CommonUtils.UpdateLastRunTime("ApptioConfig", anEntry.Scheme.Name, anEntry.Scheme.TechInfo.TechLastUpdate, Cntx.ModelSource, string.Empty);
            // With no previous run time, the minimum SQL date is sent so the net-change filter
            // returns all rows.
            if (string.IsNullOrWhiteSpace(ifChanged))
                ifChanged = CommonUtils.GetFormattedDateString(SqlDateTime.MinValue.Value);
            arguments = new NameValueCollection
            {
                { sNetChangeField, ifChanged },
            };
            return arguments;
        }

        /// <summary>
        /// Returns an empty dictionary when the execution info has no table columns configured.
        /// </summary>
        private Dictionary<string, string> CreateExportFile(AlfaDataSet anReportDataSet, AdifExecutionInfo anExecInfo,
                                                            string sFileNameBase, string sEntryName)
        {
            Dictionary<string, string> dtExportFiles = new Dictionary<string, string>();
            // Create new datatable to insert datarows to fit into the Apptio upload JSON format
            DataTable anDataTb = new DataTable { TableName = sEntryName };
            if (anExecInfo?.anApptioTable?.TableColumns == null)
                return dtExportFiles;
            // Add columns defined for current entry
            string sDateColumName = string.Empty;
            List<ElementProcessingParamsInternal> lstKeyValues = new List<ElementProcessingParamsInternal>();
            anExecInfo?.anApptioTable?.TableColumns.ForEach(item =>
            {
                if (string.IsNullOrWhiteSpace(item.BriritorColumnName))
                    return;
                // The xExportTimePeriod mapping is not exported as a column; it only names the
                // report column used to pick each row's period. If it is mapped more than once,
                // the last mapping wins.
                if (string.Equals(item.sColName, "xExportTimePeriod", StringComparison.OrdinalIgnoreCase))
                {
                    sDateColumName = item.BriritorColumnName;
                    return;
                }
                anDataTb.Columns.Add(item.sColName);
                lstKeyValues.Add(new ElementProcessingParamsInternal { SAppName = item.sColName, SEnvName = item.BriritorColumnName });
                return;
            });
            // Create new dictionary containing upload date-time wise data to be exported to Apptio
            Dictionary<string, DataTable> dtFiles = new Dictionary<string, DataTable>();
            // Iterate report data to create files to be exported to Apptio
            for (int iRow = 0; iRow < anReportDataSet.Rows.Count; iRow++)
            {
                // Initiaize new DataRow
                DataRow toInsert = anDataTb.NewRow();
                // Stays empty when the report has no column mapped to xExportTimePeriod, in which
                // case no row is exported and no file is written.
                string sUploadTimeFrame = string.Empty;
                // Add values from previous data table to new data table to match the order as per the order defined in extension
                anReportDataSet.Columns.ForEach(itmCol =>
                {
                    // One report column may feed several export columns, so every matching mapping
                    // receives the same value.
                    var dataColumnNames = lstKeyValues.FindAll(itemVal => string.Equals(itemVal.SEnvName, itmCol, StringComparison.OrdinalIgnoreCase));
                    string sReportVal = anReportDataSet.GetString(iRow, itmCol);
                    // Read upload date
                    if (string.Equals(sDateColumName, itmCol, StringComparison.OrdinalIgnoreCase))
                    {
                        // Get upload timeframe column value i.e LastYear/09(Sep)2021/
                        sUploadTimeFrame = GetUploadTimeFrame(sReportVal, anExecInfo);
                        return;
                    }
                    // Export columns with no matching report column keep their default (DBNull)
                    // value.
                    dataColumnNames?.ForEach(itemKeys => toInsert[itemKeys.SAppName] = sReportVal);
                });
                // Validate for each row if upload time exists in dictionary, if yes insert the row into that data table
                if (!string.IsNullOrWhiteSpace(sUploadTimeFrame))
                {
                    // Rows are grouped by time period; each period gets its own clone of the
                    // column layout so every file has the same schema.
                    if (dtFiles.ContainsKey(sUploadTimeFrame))
                        dtFiles[sUploadTimeFrame].Rows.Add(toInsert.ItemArray);
                    else
                    {
                        var dataTable = anDataTb.Clone();
                        dataTable.Rows.Add(toInsert.ItemArray);
                        dtFiles.Add(sUploadTimeFrame, dataTable);
                    }
                }
            }
            // The index, not the period text, goes into the file name, so names follow dictionary
            // enumeration order, e.g. Entry_0_req.json, Entry_1_req.json.
            int iIndex = 0;
            // Populate JSON for upload dates
            foreach (KeyValuePair<string, DataTable> dtRow in dtFiles)
            {
                DataContainer<DataSet> comRequest = new DataContainer<DataSet>(new DataSet { Tables = { dtRow.Value } });
                // Create filename
                string sFileName = string.Format(sFileNameBase, iIndex);
                // Append dictionary list
                dtExportFiles.Add(dtRow.Key, sFileName);
                FileHelper.WriteToLogHelper($"Total records {dtRow.Value.Rows.Count} in file {sFileName}");
                //Create Json File for every dt
                JsonHelper.SerializeObjectToJSONAndSave(comRequest, sFileName);
                iIndex++;
            }
            return dtExportFiles;
        }
        private List<ApptioExportDetails> PerformUploadOperation(Dictionary<string, string> dtFileNames, AdifExecutionInfo anExecInfo)
        {
            // A single connector serves all uploads of this entry.
            ApptioTableConnector apptio = new ApptioTableConnector(Cntx, anExecInfo.anApptioTable.dbConRef);
            var lstExportRes = new List<ApptioExportDetails>();
            foreach (var file in dtFileNames)
            {
                //Export to Apptio
                var uploadRes = apptio.ExportToApptio(file, anExecInfo.anApptioTable);
                lstExportRes.Add(uploadRes);
            }
            return lstExportRes;
        }
        private void CreateApptioExportEvent(List<ApptioExportDetails> lstExportRes, AlfaReference anDBConRef, ADIF_LogWriter anLogWriter)
        {
            if (lstExportRes == null || lstExportRes.Count <= 0)
                return;
            // Add delay in polling for each file uploaded
            int iPollingInterval = 0;
            lstExportRes?.ForEach(item =>
            {
                // Check if status is inprogress, only then raise monitoring event
                if (string.IsNullOrWhiteSpace(item.Statuscode) || !string.Equals(item.Statuscode, "InProgress", StringComparison.OrdinalIgnoreCase))
                    return;
                // Prepare input arguments to pass to monitoring event
                Dictionary<string, string> dtArgs = new Dictionary<string, string>();
                dtArgs.Add("@UploadProcessID", item.MultipartUploadProcessId);
                dtArgs.Add("@UploadGroupID", item.MultipartCalcStatusSessionId);
                // The connection reference is passed as a string so the check task can rebuild the
                // connector.
                dtArgs.Add("@DBConRef", anDBConRef.ToRefString());
                // Create APPTIO connector instance to read RepollTime configured in Briritor
                ApptioTableConnector apptio = new ApptioTableConnector(Cntx, anDBConRef);
                // Create EventRegisterInfo instance to add event to check status of Apptio extract
                EventRegisterInfo apptioEventInfo = new EventRegisterInfo("ApptioExportStatusCheckTask")
                {
                    InternalArgs = dtArgs,
                    StartDelay = apptio.GetRePollTimeInMinutes() + iPollingInterval
                };
                // Add APPTIO - Export - monitoring event
                Event anApptioEvent = Cntx.ModelSource.EventManager.RegisterEvent(apptioEventInfo);
                FileHelper.WriteToLogHelper(string.Format(ApptioCommon.msgExecutionSchedule, item.MultipartUploadProcessId, item.MultipartCalcStatusSessionId)
                                            + anApptioEvent.Reference.ToSqlString());
                // Incremented only for scheduled events, so skipped results do not widen the gap.
                iPollingInterval++;
            });
        }

        private string GetUploadTimeFrame(string sDataDateTime, AdifExecutionInfo anExecInfo)
        {
            string sTimeBucket = string.Empty;
            ApptioTableConnector apptio = new ApptioTableConnector(Cntx, anExecInfo.anApptioTable.dbConRef);
            // An unparsable date yields an empty bucket, and the caller then drops the whole row
            // from every export file.
            if (!DateTime.TryParse(sDataDateTime, out DateTime dtDate))
                return sTimeBucket;
            string sMonth = dtDate.ToString("MMM"); // Month in abbreviation format
            string sYear = dtDate.Year.ToString();// Year in numbers
            // Project settings are fetched again for every row, once per report row with a
            // parsable date.
            ApptioProjectSettings apptioProjectSettings = apptio.GetProjectSettings(anExecInfo.anApptioTable.dbConRef, out string sGetSettingsRes);
            if (!string.IsNullOrWhiteSpace(sGetSettingsRes))
            {
                FileHelper.WriteToLogHelper("Unable to read project settings. " + sGetSettingsRes, LogSubjects.None, LogHelperType.Info);
                return sTimeBucket;
            }
            if (apptioProjectSettings.AvailableTimePeriods == null || apptioProjectSettings.AvailableTimePeriods.Count <= 0)
                return sTimeBucket;
            // Iterate future time periods to check month and year available in future time periods
            apptioProjectSettings.AvailableTimePeriods.ForEach(iBucket =>
            {
                // The first period whose text contains both the month abbreviation and the year
                // wins; later matches are ignored. The "MMM" abbreviation follows the current
                // culture, so it must match the period names' language.
                if (string.IsNullOrWhiteSpace(sTimeBucket) &&
                    iBucket.Contains(sMonth, StringComparison.OrdinalIgnoreCase) &&
                    iBucket.Contains(sYear, StringComparison.OrdinalIgnoreCase))
                    sTimeBucket = iBucket;
            });
            return sTimeBucket;
        }
        #endregion
    }
}
