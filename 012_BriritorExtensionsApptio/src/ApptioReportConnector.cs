/*
 * Reads report information from a REST service through the _anRestApiManager import client: the
 * report list, a report's components, the columns of a component and the report rows. Each public
 * read method prepares the shared client before calling ImportData, and calls itself again with
 * the same argument when CheckForTokenError returns true. The preparation is
 * InitializeForElementCall, then ImportEntry objects whose IsActive flags pick the datasets, then
 * the base URL and dynamic resource properties. Column reading folds the time-period columns of
 * date-bucketised reports into one xColumn_Date column and adds one xColumn_Value column. Report
 * data reading reverses this: the raw JSON rows are parsed in parallel and each row is unpivoted
 * into one output row per time-period column, and the result replaces the ReportRowData table.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Briritor.Extensions.APIIntegration;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using Newtonsoft.Json.Linq;

namespace Briritor.Extensions.Apptio
{
    /// <summary>
    /// class to do all behaviors of Apptio connector
    /// </summary>
    public class ApptioReportConnector : ApptioConnector
    {
        #region Constructor
        /// <summary>
        /// Initializes the ApptioConnector class with a supplied IAlfaContext object
        /// </summary>
        /// <param name="anCntx">IAlfaContext object</param>
        /// <param name="sDbConName">Name of Database Connection</param>
        public ApptioReportConnector(IAlfaContext anCntx, string sDbConName) : base(anCntx, sDbConName) { }

        /// <summary>
        /// Initializes the ApptioConnector class with a supplied IAlfaContext object
        /// </summary>
        /// <param name="anCntx">IAlfaContext object</param>
        /// <param name="anDbConnectionRef">Database connection reference</param>
        public ApptioReportConnector(IAlfaContext anCntx, AlfaReference anDbConnectionRef) : base(anCntx, anDbConnectionRef) { }

        #endregion Constructor

        /// <summary>
        /// used to get Apptio report list
        /// </summary>
        /// <param name="anRefSelectedDBCon">Reference of selected Database Connection.</param>
        /// <returns>Ok response - Apptio report list otherwise error message</returns>
        public ApptioElementDetails GetListofReports(AlfaReference anRefSelectedDBCon)
        {
            ApptioElementDetails anResponse = new ApptioElementDetails();

            // A null or empty connection reference ends the call with the "no records" message and
            // no service call.
            if (AlfaReference.IsNullOrEmpty(anRefSelectedDBCon))
            {
                anResponse.ErrorResponse = ApptioCommon.msgInfo_NoReportRecordsFound.Tr();
                return anResponse;
            }

            try
            {
                APIResponseInfo dResponse = MakeElementImportCall(anRefSelectedDBCon, "ListofReports");
                // When the token check reports true, the whole listing is repeated recursively
                // with the same reference, so the result comes from the repeated call.
                if (CheckForTokenError(dResponse))
                    return GetListofReports(anRefSelectedDBCon);
                anResponse = ProcessReportListResponse(dResponse);
            }
            catch (Exception anEx)
            {
                // Any exception from the call or from parsing is turned into ErrorResponse text,
                // and the full chain of inner exception messages is written to the REST log.
                string sMessage = anEx.GetExceptionMessage();
                anResponse.ErrorResponse = sMessage;
                Briritor.Extensions.Helpers.FileHelper.WriteToLogHelper(anEx.GetCombinedMessageFromAllExceptions(), LogSubjects.REST, LogHelperType.Error);
            }

            // This check also runs after the catch block, so an empty list always ends with the
            // "no records" message in ErrorResponse, whatever text was stored there before.
            if (anResponse.ApptioTables.Count <= 0)
                anResponse.ErrorResponse = ApptioCommon.msgInfo_NoReportRecordsFound.Tr();

            return anResponse;
        }

        /// <summary>
        /// Method to read report component names
        /// </summary>
        /// <param name="oTableProcessParam">Table process param</param>
        /// <returns>List of report components</returns>
        public ApptioElementDetails GetReportComponentData(ApptioElementProcessingParams oTableProcessParam)
        {
            // A non-empty error text from initialisation is only logged, and the caller receives
            // null instead of an ApptioElementDetails.
            string sError = InitializeForElementCall(oTableProcessParam); //Set base values for import client in Properties O
            if (!string.IsNullOrWhiteSpace(sError))
            {
                Briritor.Extensions.Helpers.FileHelper.WriteToLogHelper(sError, LogSubjects.REST, LogHelperType.Error);
                return null;
            }

            // The order and the IsActive flags of these entries choose the datasets returned:
            // component names, column data and table meta info are requested, and row data is not.
            List<ImportEntry> anUsedImportEntries = new List<ImportEntry>();

            ImportEntry anImpEntry = new ImportEntry { Name = "ReportComponentData", IsActive = true };
            anUsedImportEntries.Add(anImpEntry);
            anImpEntry = new ImportEntry { Name = "ReportRowData", IsActive = false };
            anUsedImportEntries.Add(anImpEntry);
            anImpEntry = new ImportEntry { Name = "ReportColumnData", IsActive = true };
            anUsedImportEntries.Add(anImpEntry);
            anImpEntry = new ImportEntry { Name = "TableMetaInfo", IsActive = true };
            anUsedImportEntries.Add(anImpEntry);
            oTableProcessParam.ImportEntries = anUsedImportEntries;

            _anRestApiManager.UpdateBasePath(_objConfigHandler.DataTransferMap.ServiceConnectionDetails.Serviceurl); //Update Base url for import client
            // Pushes the entries into the import client under the "ReportComponentData" resource,
            // so ImportData fetches only the active datasets.
            _anRestApiManager.UpdateDynamicResourceProperties(oTableProcessParam.ImportEntries, "ReportComponentData"); //Update Response of dataset

            APIResponseInfo anResponse = _anRestApiManager.ImportData();
            // The token check runs on the raw response before the null check below, and a true
            // result restarts the method with the same parameters.
            if (CheckForTokenError(anResponse))
                return GetReportComponentData(oTableProcessParam);

            ApptioElementDetails anApptioTables = new ApptioElementDetails();

            if (anResponse == null)
            {
                anApptioTables.ErrorResponse = ApptioCommon.msgErrTableMetaInfoRead.Tr();
                return anApptioTables;
            }

            // Only components whose type is in ApptioConstants.SupportedComponentTypes are kept,
            // each carrying the view path of the request.
            anApptioTables = ProcessReportComponentResponse(anResponse, oTableProcessParam.sViewPath); //Process response to get table names
            // When no supported component is found, the result is rebuilt from the TableMetaInfo
            // dataset of the same response, so the caller still receives element details.
            if (anApptioTables.ApptioTables.Count <= 0)
                anApptioTables = ProcessTableMetaInfoResponse(anResponse);
            return anApptioTables;
        }

        /// <summary>
        /// Method to read report component columns
        /// </summary>
        /// <param name="oTableProcessParam">Table process param</param>
        /// <returns>List of Columns</returns>
        public ApptioElementDetails GetReportComponentColumns(ApptioElementProcessingParams oTableProcessParam)
        {
            // InternalParams is created when missing, so the paging values below can always be
            // set.
            if (oTableProcessParam.InternalParams == null)
                oTableProcessParam.InternalParams = new ElementProcessingParamsInternal();

            // Paging always starts at 0 with a page size of 10, whatever values the caller passed.
            oTableProcessParam.InternalParams.StartCount = 0;
            oTableProcessParam.InternalParams.PageSize = 10;
            ApptioElementDetails anApptioTables = new ApptioElementDetails();

            // ReadSection is set before InitializeForElementCall so that initialisation prepares
            // the report components section.
            oTableProcessParam.ReadSection = ApptioElementReadSet.ReportComponents;
            string sError = InitializeForElementCall(oTableProcessParam); //Set base values for import client in Properties O
            if (!string.IsNullOrWhiteSpace(sError))
            {
                Briritor.Extensions.Helpers.FileHelper.WriteToLogHelper(sError, LogSubjects.REST, LogHelperType.Error);
                return null;
            }
            List<ImportEntry> anUsedImportEntries = new List<ImportEntry>();

            // Only column data and table meta info are active here; component names and row data
            // are switched off.
            ImportEntry anImpEntry = new ImportEntry { Name = "ReportComponentData", IsActive = false };
            anUsedImportEntries.Add(anImpEntry);
            anImpEntry = new ImportEntry { Name = "ReportRowData", IsActive = false };
            anUsedImportEntries.Add(anImpEntry);
            anImpEntry = new ImportEntry { Name = "ReportColumnData", IsActive = true };
            anUsedImportEntries.Add(anImpEntry);
            anImpEntry = new ImportEntry { Name = "TableMetaInfo", IsActive = true };
            anUsedImportEntries.Add(anImpEntry);
            oTableProcessParam.ImportEntries = anUsedImportEntries;

            _anRestApiManager.UpdateBasePath(_objConfigHandler.DataTransferMap.ServiceConnectionDetails.Serviceurl); //Update Base url for import client
            _anRestApiManager.UpdateDynamicResourceProperties(oTableProcessParam.ImportEntries, "ReportComponentData"); //Update Response of dataset

            APIResponseInfo dResponse = _anRestApiManager.ImportData();
            if (CheckForTokenError(dResponse))
                return GetReportComponentColumns(oTableProcessParam);
            
            if (dResponse == null)
            {
                anApptioTables.ErrorResponse = ApptioCommon.msgErrTableRead.Tr();
                return anApptioTables;
            }

            // Builds the column list from the "ReportRowData" and "ReportColumnData" tables, then
            // passes it on to the date step, which may rename and merge columns.
            anApptioTables = ProcessTableColumNameResponse(dResponse, "ReportRowData", "ReportColumnData", oTableProcessParam.IsExport);
            // For date-bucketised reports, columns whose names start with a known time period are
            // merged into one xColumn_Date column and an xColumn_Value column is added.
            anApptioTables = ProcessReportColumnsForDates(oTableProcessParam.SelDbConRef, dResponse, anApptioTables);
            return anApptioTables;
        }

        /// <summary>
        /// Method to read report data
        /// </summary>
        /// <param name="oTableProcessParam">Table process param</param>
        /// <returns>Import response with report data</returns>
        public APIResponseInfo GetReportData(ApptioElementProcessingParams oTableProcessParam)
        {
            // ImportEntries must already be filled in by the caller, since the loop below walks it
            // without a null check.
            string sError = InitializeForElementCall(oTableProcessParam); //Set base values for import client in Properties O
            if (!string.IsNullOrWhiteSpace(sError))
            {
                Briritor.Extensions.Helpers.FileHelper.WriteToLogHelper(sError, LogSubjects.REST, LogHelperType.Error);
                return null;
            }
            
            bool bHasCustomColumn = false;
            ImportEntry anImpRowDataEntry = null;
            // Finds the ReportRowData entry that declares an xColumn_Value property and switches
            // it off, so the import does not fill that table by itself and the unpivot step can
            // build it instead; if several entries match, the last one is kept.
            oTableProcessParam.ImportEntries.ForEach(item =>
            {
                if (!string.Equals(item.Name, "ReportRowData", StringComparison.OrdinalIgnoreCase))
                    return;
                item.Property.ForEach(iProp =>
                {
                    if (string.Equals(iProp.ActualColName, "xColumn_Value", StringComparison.OrdinalIgnoreCase))
                    {
                        bHasCustomColumn = true;
                        item.IsActive = false;
                        anImpRowDataEntry = item;
                    }
                });
            });

            _anRestApiManager.UpdateBasePath(_objConfigHandler.DataTransferMap.ServiceConnectionDetails.Serviceurl); //Update Base url for import client
            // The "ReportData" resource name makes the client read the report rows with the
            // entries as changed above.
            _anRestApiManager.UpdateDynamicResourceProperties(oTableProcessParam.ImportEntries, "ReportData"); //Update dataset names to read

            APIResponseInfo aResponse = _anRestApiManager.ImportData(); //Calling the import action
            
            if (CheckForTokenError(aResponse))
                return GetReportData(oTableProcessParam);

            if (aResponse == null)
                return null;
            
            // The meta info gives the position of the total row, or -1 when the report has none.
            ApptioReportMetainfo anApptioTableDetails = ReadMetaInfoResponse(aResponse);

            // Custom value columns trigger the rebuild of ReportRowData from the raw JSON, with
            // the total row removed by its position inside ProcessReportResponse.
            if (bHasCustomColumn && string.IsNullOrWhiteSpace(anApptioTableDetails.ErrorResponse))
                aResponse = ProcessReportResponse(aResponse, anApptioTableDetails.iRowNumOfTotal, oTableProcessParam, anImpRowDataEntry);
            
            // Without custom columns the imported table is kept, and when a total row exists it is
            // taken to be the last row and removed. For example, 11 imported rows with
            // iRowNumOfTotal 10 leave 10 rows.
            if (string.IsNullOrWhiteSpace(anApptioTableDetails.ErrorResponse) && !bHasCustomColumn && anApptioTableDetails.iRowNumOfTotal != -1 && aResponse.Data.Tables["ReportRowData"].Rows.Count > 0)
                aResponse.Data.Tables["ReportRowData"].Rows.RemoveAt(aResponse.Data.Tables["ReportRowData"].Rows.Count - 1);

            return aResponse;
        }
        
        /// <summary>
        /// Used to update Meta-info of the report
        /// </summary>
        /// <param name="anTableDetails">Import Response</param>
        /// <returns>Meta-info with row count and row number of the total row</returns>
        public ApptioReportMetainfo ReadMetaInfoResponse(APIResponseInfo anTableDetails)
        {
            // Both numbers start at -1, which callers read as "not known"; ErrorResponse starts
            // empty, and an empty value means the read succeeded.
            ApptioReportMetainfo objTableMeta = new ApptioReportMetainfo { iTableRowCount = -1, iRowNumOfTotal = -1, ErrorResponse = string.Empty };
            // Only the status of the first response in the list is checked.
            if (!anTableDetails.Responses[0].Response.IsSuccessStatusCode)
            {
                objTableMeta.ErrorResponse = ApptioCommon.msgErrTableMetaInfoRead.Tr();
                return objTableMeta;
            }

            if (!anTableDetails.Data.Tables.Contains("TableMetaInfo") || anTableDetails.Data.Tables["TableMetaInfo"].Rows.Count <= 0)
            {
                objTableMeta.ErrorResponse = ApptioCommon.msgErrTableMetaInfoRead.Tr();
                return objTableMeta;
            }
            string _TableRowCount = "TableRowCount";
            string _RowNumberOfTotalRow = "RowNumberOfTotalRow";
            string sValue = string.Empty;
            int iRowCount = -1;
            int iNumOftotalRow = -1;
            // When several meta rows exist, the values of the last row win because each row
            // overwrites them. A value that fails to parse sets the number to 0, since
            // int.TryParse writes 0 on failure.
            if (anTableDetails.Data.Tables["TableMetaInfo"].Columns.Contains(_TableRowCount))
            {
                foreach (DataRow r in anTableDetails.Data.Tables["TableMetaInfo"].Rows)
                {
                    sValue = (r[_TableRowCount] != DBNull.Value) ? r[_TableRowCount].ToString() : string.Empty;
                    if (!string.IsNullOrWhiteSpace(sValue))
                        int.TryParse(sValue, out iRowCount);
                    sValue = (r[_RowNumberOfTotalRow] != DBNull.Value) ? r[_RowNumberOfTotalRow].ToString() : string.Empty;
                    if (!string.IsNullOrWhiteSpace(sValue))
                        int.TryParse(sValue, out iNumOftotalRow);
                }
            }
            // The row count is never left at -1, while iRowNumOfTotal keeps -1 as the "no total
            // row" marker used by GetReportData and ProcessReportResponse.
            if (iRowCount == -1)
                iRowCount = 0;
            objTableMeta.iTableRowCount = iRowCount;
            objTableMeta.iRowNumOfTotal = iNumOftotalRow;
            return objTableMeta;
        }

        /// <summary>
        /// Method to read report list
        /// </summary>
        /// <param name="anResponse">Import response</param>
        /// <returns>Response of Apptio tables objs</returns>
        private ApptioElementDetails ProcessReportListResponse(APIResponseInfo anResponse)
        {
            ApptioElementDetails anApptioTables = new ApptioElementDetails();
            // An error text read from the response is returned at once, with no report rows.
            string sErrMsg = ReadErrorMessage(anResponse);
            if (!string.IsNullOrWhiteSpace(sErrMsg))
            {
                anApptioTables.ErrorResponse = sErrMsg;
                return anApptioTables;
            }

            string sColName = "Names";
            string sColPath = "reportPath";
            string sColID = "Id";
            string sActive = "Active";

            anApptioTables.ApptioTables = new List<ApptioElement>();
            List<string> lstReportPaths = new List<string>();
            // Report rows are taken from the first table of the response data, whatever its name.
            foreach (DataRow iDataRow in anResponse.Data?.Tables[0].Rows)
            {
                bool bValue;
                // Rows whose Active value is missing, not a boolean or false are skipped.
                if (!bool.TryParse(iDataRow[sActive].ToString(), out bValue) || !bValue)
                    continue;

                string sName = iDataRow[sColName].ToString();
                string sPath = iDataRow[sColPath].ToString();
                // Duplicates are found by the full path with a case-sensitive match, and the first
                // row with a given path wins.
                if (lstReportPaths.Contains(sPath))
                    continue;
                lstReportPaths.Add(sPath);
                // Keeps the path from "/.View" onward, so "Proj/Reports/.View/Sales" becomes
                // "/.View/Sales". The duplicate check above uses the full path before this
                // trimming.
                sPath = sPath.Substring(sPath.IndexOf("/.View"));
                string sID = iDataRow[sColID].ToString();
                ApptioElement anApptioTable = new ApptioElement { Name = sName, Path = sPath, Id = sID };
                anApptioTables.ApptioTables.Add(anApptioTable);
            }
            return anApptioTables;
        }

        /// <summary>
        /// Method to read report component names
        /// </summary>
        /// <param name="anResponse">Import response</param>
        /// <param name="sViewPath">Path of the report view</param>
        /// <returns>Response of Apptio tables objs</returns>
        private ApptioElementDetails ProcessReportComponentResponse(APIResponseInfo anResponse, string sViewPath)
        {
            ApptioElementDetails anApptioTables = new ApptioElementDetails();

            string sColName = "Names";
            string sColID = "ComponentID";
            string sType = "ComponentType";

            // Each row of the ReportComponentData table is one component, with its name, ID and
            // type read from fixed column names.
            foreach (DataRow iDataRow in anResponse.Data?.Tables["ReportComponentData"].Rows)
            {
                string sName = iDataRow[sColName].ToString();
                string sID = iDataRow[sColID].ToString();
                string sReportType = iDataRow[sType].ToString();
                // The component type is matched case-insensitively against the supported types,
                // and all other components are dropped.
                if (ApptioConstants.SupportedComponentTypes.Any(item => string.Equals(sReportType, item, StringComparison.OrdinalIgnoreCase)))
                {
                    // Every kept component gets the same view path, the one passed in for the
                    // report.
                    ApptioElement anApptioTable = new ApptioElement { Name = sName, Path = sViewPath, Id = sID };
                    anApptioTables.ApptioTables.Add(anApptioTable);
                }
            }
            return anApptioTables;
        }

        /// <summary>
        /// Method to update report columns for date bucketised reports
        /// </summary>
        /// <param name="anRefSelectedDbCon">Reference of db connection</param>
        /// <param name="anResponse">Import response</param>
        /// <param name="anApptioTables">Apptio element details</param>
        /// <returns>Response of Apptio tables objs with columns</returns>
        private ApptioElementDetails ProcessReportColumnsForDates(AlfaReference anRefSelectedDbCon, APIResponseInfo anResponse, ApptioElementDetails anApptioTables)
        {
            //Is Date Bucketized
            ApptioElement anFirstTable = ProcessTableMetaInfoResponse(anResponse).ApptioTables.First();
            // Only the DateBucketised flag of the first table in the meta info decides whether
            // date handling applies.
            bool bDateBucketised = anFirstTable.DateBucketised;

            if (!bDateBucketised)
                return anApptioTables;

            List<string> lstFormattedTimePeriods = GetFormattedAvailableTimePeriods(anRefSelectedDbCon);

            // A date-bucketised report with no known time periods returns the columns unchanged
            // but with a time-period error message.
            if (lstFormattedTimePeriods.Count <= 0)
            {
                anApptioTables.ErrorResponse = ApptioCommon.msgTimePeriodNotFound.Tr();
                return anApptioTables;
            }

            anApptioTables.ApptioTables.ForEach(iTable =>
            {
                // Each table's column list is replaced by a merged list in which all time-period
                // columns share the name xColumn_Date.
                iTable.TableColumns = UpdateColumns(iTable.TableColumns, lstFormattedTimePeriods);
            });
            return anApptioTables;
        }

        /// <summary>
        /// Builds every spelling of the project's time periods that a report column header may
        /// start with, from the project settings of the given connection; an empty list means the
        /// settings could not be read.
        /// </summary>
        private List<string> GetFormattedAvailableTimePeriods(AlfaReference anRefSelectedDbCon)
        {
            List<string> lstFormattedTimePeriods = new List<string>();

            ApptioProjectSettings anProjectSettings = GetProjectSettings(anRefSelectedDbCon, out string sErrorMessage);

            if (anProjectSettings == null)
                return lstFormattedTimePeriods;

            // For a period "Jan:FY2020" this adds "Jan FY2020" and "Jan FY2020 : ". The first time
            // the year "FY2020" appears, it also adds "FY2020" and each quarter and half-year
            // constant followed by a space and "FY2020", with no duplicates.
            anProjectSettings.AvailableTimePeriods.ForEach(item =>
            {
                string sToAdd = item.Replace(":FY", " FY");
                lstFormattedTimePeriods.Add(sToAdd);
                // The year is the last space-separated token of the reformatted period.
                string sToAddYear = sToAdd.Split(' ').ToList().Last();
                lstFormattedTimePeriods.Add(sToAdd + " : ");
                // The year check stops the quarter and half-year entries from being added again
                // for every period in the same year.
                if (!lstFormattedTimePeriods.Contains(sToAddYear))
                {
                    lstFormattedTimePeriods.Add(sToAddYear);
                    ApptioConstants.g_lstQuarterCons.ForEach(iQt =>
                    {
                        string sQt = iQt + " " + sToAddYear;
                        if (!lstFormattedTimePeriods.Contains(sQt))
                            lstFormattedTimePeriods.Add(sQt);
                    });
                    ApptioConstants.g_lstHalfYearCons.ForEach(iHalf =>
                    {
                        string sHYear = iHalf + " " + sToAddYear;
                        if (!lstFormattedTimePeriods.Contains(sHYear))
                            lstFormattedTimePeriods.Add(sHYear);
                    });
                }
            });

            return lstFormattedTimePeriods;
        }

        /// <summary>
        /// Returns a new column list in which time-period columns are renamed by CheckColumnType
        /// and then merged, because names are deduplicated case-insensitively and the first column
        /// with a name is kept.
        /// </summary>
        private List<ApptioColumnInfo> UpdateColumns(List<ApptioColumnInfo> lstColInfo, List<string> AvailableTimePeriods)
        {
            List<ApptioColumnInfo> lstColInfoUpdated = new List<ApptioColumnInfo>();
            lstColInfo.ForEach(item =>
            {
                ApptioColumnInfo anColInfo = CheckColumnType(AvailableTimePeriods, item);

                // Every time-period column has become xColumn_Date, so only the first one
                // survives. For example, three month columns and two plain columns give three
                // entries.
                if (lstColInfoUpdated.Find(iUpdatedCol => string.Equals(iUpdatedCol.sColName, anColInfo.sColName, StringComparison.OrdinalIgnoreCase)) == null)
                    lstColInfoUpdated.Add(anColInfo);
            });

            // This lookup for xColumn_Date is case-sensitive, while the deduplication above
            // ignores case.
            if (lstColInfoUpdated.Find(iUpdatedCol => string.Equals(iUpdatedCol.sColName, "xColumn_Date")) != null)
            {
                ApptioColumnInfo anInfo = new ApptioColumnInfo { BriritorColumnName = "xColumn_Value", sColName = "xColumn_Value", eColType = ADIF_DataType.Real, eDefaultColType = ADIF_DataType.Real, bColInclude = true, };
                // The value column is inserted two places before the end. For example, [A,
                // xColumn_Date, B, C] (count 4) becomes [A, xColumn_Date, xColumn_Value, B, C].
                lstColInfoUpdated.Insert(lstColInfoUpdated.Count - 2, anInfo);
            }
            
            return lstColInfoUpdated;
        }

        /// <summary>
        /// Marks a column as a date column when the part of its name before the first colon,
        /// trimmed, is one of the formatted time periods. For example, "Jan FY2020 : Cost" matches
        /// "Jan FY2020".
        /// </summary>
        private ApptioColumnInfo CheckColumnType(List<string> AvailableTimePeriods, ApptioColumnInfo anColInfo)
        {
            List<string> lstStr = anColInfo.sColName.Split(':').ToList();
            if (!AvailableTimePeriods.Contains(lstStr[0].Trim()))
                return anColInfo;
            // Both names and both type fields are set, so the column is stored as a DateTime
            // column named xColumn_Date.
            anColInfo.sColName = "xColumn_Date";
            anColInfo.BriritorColumnName = "xColumn_Date";
            anColInfo.eColType = ADIF_DataType.DateTime;
            anColInfo.eDefaultColType = ADIF_DataType.DateTime;
            return anColInfo;
        }

        /// <summary>
        /// Method to check for the Custom Date Columns
        /// </summary>
        /// <param name="oTableProcessParam">Table Process Param</param>
        /// <returns>True if the report row entry is present</returns>
        private bool CheckCustomDateColumns(ApptioElementProcessingParams oTableProcessParam)
        {
            // Any ReportRowData entry counts, whatever its properties, and every such entry is
            // switched off.
            bool bHasCustomColumn = false;
            oTableProcessParam.ImportEntries.ForEach(item =>
            {
                if (!string.Equals(item.Name, "ReportRowData", StringComparison.OrdinalIgnoreCase))
                    return;
                bHasCustomColumn = true;
                item.IsActive = false;
            });
            return bHasCustomColumn;
        }

        /// <summary>
        /// Method to Process the report Response
        /// </summary>
        /// <param name="anResponse">Import response</param>
        /// <param name="iRowNumOfTotal">Row number of the total row</param>
        /// <param name="oTableProcessParam">Table process param</param>
        /// <param name="anImpRowDataEntry">Import entry of the report rows</param>
        /// <returns>Import response with the processed report rows</returns>
        private APIResponseInfo ProcessReportResponse(APIResponseInfo anResponse, int iRowNumOfTotal, ApptioElementProcessingParams oTableProcessParam, ImportEntry anImpRowDataEntry)
        {
            // Blocks on the body read and logs the whole raw JSON, because cell values are read
            // from the JSON arrays instead of the imported tables.
            string sJsonResponse = anResponse.Responses[0].Response.Content.ReadAsStringAsync().Result;
            Briritor.Extensions.Helpers.FileHelper.WriteToLogHelper(sJsonResponse, LogSubjects.REST, LogHelperType.Info);
            // Each report column gets its zero-based position in ReportColumnData, and that
            // position is used as an index into every JSON row array.
            List<ElementProcessingParamsInternal> anLstMatchProperites = GetReportActualColumns(anResponse);

            if (anLstMatchProperites.Count <= 0)
            {
                Briritor.Extensions.Helpers.FileHelper.WriteToLogHelper("Empty match properties.", LogSubjects.REST, LogHelperType.Info);
                return anResponse;
            }

            List<List<string>> lstEachRowContent = GetIndividualRecordData(sJsonResponse);

            if (lstEachRowContent.Count <= 0)
            {
                Briritor.Extensions.Helpers.FileHelper.WriteToLogHelper("Empty row contents.", LogSubjects.REST, LogHelperType.Info);
                return anResponse;
            }

            // Here the total row is removed by its position in the parsed rows, unlike
            // GetReportData, which removes the last imported row.
            if (iRowNumOfTotal != -1)
                lstEachRowContent.RemoveAt(iRowNumOfTotal);

            DataTable anNewTable = new DataTable("ReportRowData");
            // The new table gets one column per property of the row entry. A property whose
            // ActualColName equals a report column name exactly (case-sensitive) gives that column
            // its output name; otherwise a new match entry is added that holds only the source
            // name.
            anImpRowDataEntry?.Property.ForEach(iProp =>
            {
                anNewTable.Columns.Add(iProp.Name);
                ElementProcessingParamsInternal anCurMatchProp = anLstMatchProperites.Find(iPropery => string.Equals(iProp.ActualColName, iPropery.SAppName));
                if (anCurMatchProp != null)
                {
                    anCurMatchProp.SEnvName = iProp.Name;
                    return;
                }
                anCurMatchProp = new ElementProcessingParamsInternal { SAppName = iProp.ActualColName };
                anLstMatchProperites.Add(anCurMatchProp);
            });
                
            // Time periods are read again from the project settings so that column headers can be
            // recognised as value columns.
            List<string> lstAvailableTimeColmns = GetFormattedAvailableTimePeriods(oTableProcessParam.SelDbConRef);

            if (lstAvailableTimeColmns.Count <= 0)
            {
                Briritor.Extensions.Helpers.FileHelper.WriteToLogHelper("There are no available time columns", LogSubjects.REST, LogHelperType.Info);
                return anResponse;
            }

            // A header with a colon after its first character is cut to "first part : ". For
            // example, "Jan FY2020 : Cost" becomes "Jan FY2020 : ", which matches the formatted
            // list case-insensitively, and the column is then marked as an xColumn_Value source.
            anLstMatchProperites.ForEach(item =>
            {
                string sColName = item.SAppName;
                if (sColName.IndexOf(':') > 0)
                {
                    List<string> lstVal = sColName.Split(':').ToList();
                    sColName = lstVal.First().Trim() + " : ";
                }

                if (string.IsNullOrWhiteSpace(lstAvailableTimeColmns.Find(itimeCol => string.Equals(sColName, itimeCol, StringComparison.OrdinalIgnoreCase))))
                    return;
                item.SEnvName = "xColumn_Value";
            });

            // The built table replaces any existing ReportRowData table in the response dataset,
            // so callers read the unpivoted rows under the same name.
            anNewTable = ReadDataFromResponse(anResponse, anNewTable, lstEachRowContent, anLstMatchProperites);
            if (anResponse.Data.Tables.Contains("ReportRowData"))
                anResponse.Data.Tables.Remove("ReportRowData");

            anResponse.Data.Tables.Add(anNewTable);
            return anResponse;
        }

        /// <summary>
        /// Reads the first value of the given header from the request message that produced the
        /// first response; a missing header gives an empty string.
        /// </summary>
        private string ReadValueFromHeader(APIResponseInfo anResponse, string sKeyName)
        {
            string sTimePeriod = string.Empty;
            IEnumerable<string> anHeaderEnumerable = new List<string>();
            anResponse.Responses[0].Response.RequestMessage.Headers.TryGetValues(sKeyName, out anHeaderEnumerable);
            if (anHeaderEnumerable != null && anHeaderEnumerable.Count() > 0)
                sTimePeriod = anHeaderEnumerable.First();
            return sTimePeriod;
        }

        /// <summary>
        /// Unpivots the parsed rows: each source row gives one output row per value column, holding
        /// the shared columns, the cell value, the source header as xColumn_Date and the from/to
        /// dates of the request. For example, 2 rows with 3 month columns give 6 rows.
        /// </summary>
        private DataTable ReadDataFromResponse(APIResponseInfo anResponse, DataTable anNewTable, List<List<string>> lstEachRowContent, List<ElementProcessingParamsInternal> anLstMatchProperites)
        {
            // The two lists split the columns by output name: xColumn_Value columns become
            // separate rows, and all others are copied into every row produced from the same
            // source row.
            List<ElementProcessingParamsInternal> anPropToSplit = anLstMatchProperites.FindAll(item => string.Equals(item.SEnvName, "xColumn_Value", StringComparison.OrdinalIgnoreCase));
            List<ElementProcessingParamsInternal> anPropToReplicate = anLstMatchProperites.FindAll(item => !string.Equals(item.SEnvName, "xColumn_Value", StringComparison.OrdinalIgnoreCase));
            string sFromDate = ReadValueFromHeader(anResponse, "xDataDate_From");
            string sToDate = ReadValueFromHeader(anResponse, "xDataDate_To");
            
            int iTotalRows = lstEachRowContent.Count;
            if (iTotalRows <= 0)
                return anNewTable;
            // Source rows are cut into ranges of 100 and processed in parallel, with the thread
            // count taken from GetImportThreadCount.
            var rangePartitioner = Partitioner.Create(0, iTotalRows, 100);
            Briritor.Extensions.Helpers.FileHelper.WriteToLogHelper("ReportConnector - ReadDataFromResponse started", LogSubjects.REST, LogHelperType.Info);
            List<DataTable> lstdtTempTable = new List<DataTable>();
            Parallel.ForEach(rangePartitioner, new ParallelOptions { MaxDegreeOfParallelism = GetImportThreadCount() }, (aRange , loopState) =>
            {
                // Each worker fills its own schema clone, since DataTable does not support
                // concurrent writes, and hands the finished table over under a lock.
                DataTable dtTemp = anNewTable.Clone();
                for (int idxer = aRange.Item1; idxer < aRange.Item2; idxer++)
                {
                    anPropToSplit.ForEach(iSplitProps =>
                    {
                        DataRow anDataRow = dtTemp.NewRow();
                        anPropToReplicate.ForEach(iRepliProps =>
                        {
                            if (string.IsNullOrWhiteSpace(iRepliProps.SEnvName))
                                return;
                            // Each shared cell is read from the source row at the column's
                            // position, so StartCount must be a valid index into that row.
                            anDataRow[iRepliProps.SEnvName] = lstEachRowContent[idxer][iRepliProps.StartCount];
                        });
                        if (string.IsNullOrWhiteSpace(iSplitProps.SEnvName))
                            return;
                        // The row writes the columns xColumn_Date, xDataDate_From and
                        // xDataDate_To, so the row entry's properties must define those names as
                        // columns.
                        anDataRow[iSplitProps.SEnvName] = lstEachRowContent[idxer][iSplitProps.StartCount];
                        anDataRow["xColumn_Date"] = iSplitProps.SAppName;
                        anDataRow["xDataDate_From"] = sFromDate;
                        anDataRow["xDataDate_To"] = sToDate;
                        dtTemp.Rows.Add(anDataRow);
                    });
                }
                lock (lstdtTempTable)
                    lstdtTempTable.Add(dtTemp);
            });

            // Worker tables are merged in the order in which workers finished, so rows from
            // different ranges may not follow source order.
            lstdtTempTable.ForEach(tbl =>
            {
                foreach (DataRow r in tbl.Rows)
                    anNewTable.ImportRow(r);
            });
            Briritor.Extensions.Helpers.FileHelper.WriteToLogHelper("ReportConnector - ReadDataFromResponse completed", LogSubjects.REST, LogHelperType.Info);
            return anNewTable;
        }

        /// <summary>
        /// Method to Process the report Column Response
        /// </summary>
        /// <param name="anResponse">Import response</param>
        /// <returns>List of report columns with their positions</returns>
        private List<ElementProcessingParamsInternal> GetReportActualColumns(APIResponseInfo anResponse)
        {
            List<ElementProcessingParamsInternal> lstColumNames = new List<ElementProcessingParamsInternal>();
            if (!anResponse.Data.Tables.Contains("ReportColumnData"))
                return lstColumNames;

            // The column data table is copied before it is read, and only its first item per row,
            // the column header, is used.
            DataTable dtColumnData = anResponse.Data.Tables["ReportColumnData"].Copy();
            int iStartIndex = -1;
            foreach (DataRow dRow in dtColumnData.Rows)
            {
                iStartIndex = iStartIndex + 1;
                // For example, the third row gets StartCount 2, which matches the third cell of
                // each JSON row array.
                ElementProcessingParamsInternal objMatchProps = new ElementProcessingParamsInternal { SAppName = dRow.ItemArray[0].ToString(), StartCount = iStartIndex };
                lstColumNames.Add(objMatchProps);
            }
            return lstColumNames;
        }

        /// <summary>
        /// Method to read contents of each Row
        /// </summary>
        /// <param name="strJson">JSON response</param>
        /// <returns>List of records</returns>
        private List<List<string>> GetIndividualRecordData(string strJson)
        {
            List<List<string>> lstEachRowContent = new List<List<string>>();
            JToken dJsonObj = JToken.Parse(strJson);
            // Each element of the data array under the "table" object is one report row.
            List<JToken> sRowTokens = dJsonObj.SelectTokens("table.data[*]").ToList();
            int iTotalRows = sRowTokens.Count;
            if (iTotalRows <= 0)
                return lstEachRowContent;
            // Rows are converted in parallel ranges of 100, and each range is stored under its
            // start index.
            var rangePartitioner = Partitioner.Create(0, iTotalRows, 100);
            SortedDictionary<int, List<List<string>>> dicRangeContent = new SortedDictionary<int, List<List<string>>>();
            Parallel.ForEach(rangePartitioner, new ParallelOptions { MaxDegreeOfParallelism = GetImportThreadCount() }, (aRange, loopState) =>
            {
                List<List<string>> lstEachRecordContent = new List<List<string>>();
                for (int iCount = aRange.Item1; iCount < aRange.Item2; iCount++)
                {
                    JToken jRecordToken = sRowTokens[iCount];
                    // Only array tokens are kept as rows; any other token in the data array is
                    // skipped.
                    if (jRecordToken.GetType() == typeof(Newtonsoft.Json.Linq.JArray))
                    {
                        Newtonsoft.Json.Linq.JArray jEachRowContent = (Newtonsoft.Json.Linq.JArray)jRecordToken;
                        List<string> lstRecordAsString = new List<string>();
                        for (int jCount = 0; jCount < jEachRowContent.Count; jCount++)
                        {
                            lstRecordAsString.Add(jEachRowContent[jCount].ToString());
                        }
                        lstEachRecordContent.Add(lstRecordAsString);
                    }
                }
                // The SortedDictionary is keyed by range start, so concatenating its values
                // restores the source row order whatever order the workers finish in.
                lock (dicRangeContent)
                    dicRangeContent[aRange.Item1] = lstEachRecordContent;
            });
            foreach (List<List<string>> lstRangeContent in dicRangeContent.Values)
                lstEachRowContent.AddRange(lstRangeContent);
            return lstEachRowContent;
        }
    }
}
