/*
 * Reads Apptio table information through the base connector's REST import machinery. Each public
 * table method builds five named import entries with only the needed ones active, stores them on
 * the parameter object and calls GetTableData. GetTableData marks the request as a table, lets the
 * base class prepare it, sets the REST base path and resources, and imports; a null result means
 * preparation failed and becomes the method's ErrorResponse. Otherwise a base or private parser
 * turns the response DataSet into a result object. The version lookup first rewrites the entries
 * so that one response column per time period is read.
 */
using Briritor.Extensions.APIIntegration;
using Briritor.Extensions.Helpers;
using QuanoLix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace Briritor.Extensions.Apptio
{
	/// <summary>
	/// Table-specific connector on top of ApptioConnector; both constructors only pass the context
	/// and the connection, by name or by reference, to the base.
	/// </summary>
	public class ApptioTableConnector : ApptioConnector
	{
		public ApptioTableConnector(AlfaCore.IAlfaContext anCntx, string sDbConName) : base(anCntx, sDbConName)
		{
		}
		public ApptioTableConnector(AlfaCore.IAlfaContext anCntx, AlfaReference anDbConnectionRef) : base(anCntx, anDbConnectionRef)
		{
		}
		/// <summary>
		/// Returns table names only; each ApptioElement in the result has just Name set.
		/// </summary>
		public ApptioElementDetails GetListofTables(AlfaReference anRefSelectedDBCon)
		{
			ApptioElementDetails apptioTableInfo = new ApptioElementDetails();
			// A null or empty connection reference returns the localized read-connection error
			// without any service call.
			if (AlfaReference.IsNullOrEmpty(anRefSelectedDBCon))
			{
				apptioTableInfo.ErrorResponse = ApptioCommon.msgError_ReadDataConnection.Tr();
				return apptioTableInfo;
			}
			try
			{
				// Runs the base import for the ListofTables element on the given connection.
				APIResponseInfo listofTables = MakeElementImportCall(anRefSelectedDBCon, "ListofTables");
				// On a token error the call is repeated and its result is returned, up to the shared
				// retry limit of CheckForTokenError.
				if (CheckForTokenError(listofTables)) return GetListofTables(anRefSelectedDBCon);
				apptioTableInfo = ProcessTableListResponse(listofTables);
			}
			catch (Exception anException)
			{
				// Any exception, including one raised while parsing, becomes the ErrorResponse
				// text and the combined chained message goes to the log, so the caller gets a
				// result object instead of the exception.
				string sErrMsg = anException.GetExceptionMessage();
				apptioTableInfo.ErrorResponse = sErrMsg;
				FileHelper.WriteToLogHelper(anException.GetCombinedMessageFromAllExceptions());
			}
			return apptioTableInfo;

		}
		/// <summary>
		/// Requests column definitions and row data together: of the five entries only
		/// TableColumnData and TableRowData are active, and the list replaces any ImportEntries
		/// already on the parameter object.
		/// </summary>
		public ApptioElementDetails GetTableColumns(ApptioElementProcessingParams oTableProcessParam)
		{
			ApptioElementDetails apptioElementInfo = new ApptioElementDetails();

			// List of import Entries we have to process this.
			List<ImportEntry> oTableImportEntries = new List<ImportEntry>();
			ImportEntry oImportEntry = new ImportEntry { Name = "TableColumnData", IsActive = true };
			oTableImportEntries.Add(oImportEntry);

			// Metainformation about the table
			oImportEntry = new ImportEntry { Name = "TableMetaInfo", IsActive = false };
			oTableImportEntries.Add(oImportEntry);
			// Versioning information in the table.
			oImportEntry = new ImportEntry { Name = "TableVersionInfo", IsActive = false };
			oTableImportEntries.Add(oImportEntry);
			// Actual data that is there in the table.
			oImportEntry = new ImportEntry { Name = "TableRowData", IsActive = true };
			oTableImportEntries.Add(oImportEntry);

			// Response recieved from the application.
			oImportEntry = new ImportEntry { Name = "TableResponseMessage", IsActive = false };
			oTableImportEntries.Add(oImportEntry);

			oTableProcessParam.ImportEntries = oTableImportEntries;

			// Call the common read 
			APIResponseInfo oTableData = GetTableData(oTableProcessParam);
			// Null means preparation in GetTableData reported an error, which it has already
			// logged.
			if (oTableData == null)
			{
				apptioElementInfo.ErrorResponse = ApptioCommon.msgErrTableRead.Tr();
				return apptioElementInfo;
			}
			// The two entry names tell the base parser which DataSet tables hold the rows and the
			// column data; IsExport is passed through unchanged.
			apptioElementInfo = ProcessTableColumNameResponse(oTableData, "TableRowData", "TableColumnData", oTableProcessParam.IsExport);

			return apptioElementInfo;
		}
		/// <summary>
		/// Shared read path for every table call; it configures the REST manager in a fixed order,
		/// base path from the mapping's Serviceurl, then the import entries as the TableData
		/// resource, then the import itself, and returns null when preparation reports an error.
		/// </summary>
		public APIResponseInfo GetTableData(ApptioElementProcessingParams oTableProcessParam)
		{

			// Set on the caller's object before InitializeForElementCall runs.
			oTableProcessParam.bIsTable = true;
			string sErrorMsg = InitializeForElementCall(oTableProcessParam);
			// A non-blank message means preparation failed; it is logged at Info level and null is
			// returned instead of a response.
			if (!string.IsNullOrWhiteSpace(sErrorMsg))
			{
				FileHelper.WriteToLogHelper(sErrorMsg, QuanoLix.LogSubjects.General, LogHelperType.Info);
				return null;
			}
			_anRestApiManager.UpdateBasePath(_objConfigHandler.DataTransferMap.ServiceConnectionDetails.Serviceurl);
			_anRestApiManager.UpdateDynamicResourceProperties(oTableProcessParam.ImportEntries, "TableData");
			APIResponseInfo apiImportedResponse = _anRestApiManager.ImportData();
			// As in GetListofTables, the read is repeated on a token error and the repeated
			// response is returned.
			if (CheckForTokenError(apiImportedResponse)) return GetTableData(oTableProcessParam);
			return apiImportedResponse;
		}

		/// <summary>
		/// Only TableMetaInfo is active, so the response carries table metadata and no row data.
		/// </summary>
		public ApptioElementDetails GetTableMetaInfo(ApptioElementProcessingParams oTableProcessParam)
		{
			ApptioElementDetails oApptioElementDetails = new ApptioElementDetails();
			// List of import Entries we have to process this.
			List<ImportEntry> oTableImportEntries = new List<ImportEntry>();
			ImportEntry oImportEntry = new ImportEntry { Name = "TableColumnData", IsActive = false };
			oTableImportEntries.Add(oImportEntry);

			// Versioning information in the table.
			oImportEntry = new ImportEntry { Name = "TableVersionInfo", IsActive = false };
			oTableImportEntries.Add(oImportEntry);

			// Metainformation about the table
			oImportEntry = new ImportEntry { Name = "TableMetaInfo", IsActive = true };
			oTableImportEntries.Add(oImportEntry);

			// Actual data that is there in the table.
			oImportEntry = new ImportEntry { Name = "TableRowData", IsActive = false };
			oTableImportEntries.Add(oImportEntry);

			// Response recieved from the application.
			oImportEntry = new ImportEntry { Name = "TableResponseMessage", IsActive = false };
			oTableImportEntries.Add(oImportEntry);

			oTableProcessParam.ImportEntries = oTableImportEntries;

			// Call the common read 
			APIResponseInfo oTableData = GetTableData(oTableProcessParam);
			if (oTableData == null)
			{
				oApptioElementDetails.ErrorResponse = ApptioCommon.msgErrTableMetaInfoRead.Tr();
				return oApptioElementDetails;
			}
			oApptioElementDetails = ProcessTableMetaInfoResponse(oTableData);

			return oApptioElementDetails;
		}
		/// <summary>
		/// Returns the non-blank versioned period values for one table and logs how long the lookup
		/// took.
		/// </summary>
		public ApptioTableVersionedDetails GetTableVersionDetail(ApptioElementProcessingParams oTableProcessParam)
		{
			ApptioTableVersionedDetails tableVersionDetails = new ApptioTableVersionedDetails();

			//Get the start time.
			DateTime sStartTime = DateTime.UtcNow;
			// Initialize for calling the current element to update the data.
			oTableProcessParam = InitializeForVersioningCall(oTableProcessParam);
			// InitializeForVersioningCall has replaced the entries with one TableVersionInfo
			// column per period; if it returned early, whatever entries the parameters already
			// held are used for this read.
			APIResponseInfo oVersionData = GetTableData(oTableProcessParam);
			if (oVersionData == null)
			{
				tableVersionDetails.ErrorResponse = ApptioCommon.msgErrTableVersion.Tr();
				return tableVersionDetails;
			}

			tableVersionDetails = ProcessTableVersionInfoResponse(oVersionData);

			// Calculate the time for processing.
			DateTime sEndTime = DateTime.UtcNow;
			// The elapsed time spans preparation, the service call and parsing; it is logged only
			// when the read returned a response, not on the null path above.
			TimeSpan sRequiredTime = sEndTime.Subtract(sStartTime);

			FileHelper.WriteToLogHelper($"Time to check versioning details for {oTableProcessParam.ElementName} - {sRequiredTime.TotalSeconds} seconds.", QuanoLix.LogSubjects.General, LogHelperType.Info);

			return tableVersionDetails;
		}
		/// <summary>
		/// Only TableResponseMessage is active; the response goes through the same metadata parser,
		/// and the null case reuses the metadata read error message.
		/// </summary>
		public ApptioElementDetails CheckTableConnectivity(ApptioElementProcessingParams oTableProcessParam)
		{
			ApptioElementDetails oApptioElementDetails = new ApptioElementDetails();

			// List of import Entries we have to process this.
			List<ImportEntry> oTableImportEntries = new List<ImportEntry>();
			ImportEntry oImportEntry = new ImportEntry { Name = "TableColumnData", IsActive = false };
			oTableImportEntries.Add(oImportEntry);

			// Versioning information in the table.
			oImportEntry = new ImportEntry { Name = "TableVersionInfo", IsActive = false };
			oTableImportEntries.Add(oImportEntry);

			// Metainformation about the table
			oImportEntry = new ImportEntry { Name = "TableMetaInfo", IsActive = false };
			oTableImportEntries.Add(oImportEntry);

			// Actual data that is there in the table.
			oImportEntry = new ImportEntry { Name = "TableRowData", IsActive = false };
			oTableImportEntries.Add(oImportEntry);

			// Response recieved from the application.
			oImportEntry = new ImportEntry { Name = "TableResponseMessage", IsActive = true };
			oTableImportEntries.Add(oImportEntry);

			oTableProcessParam.ImportEntries = oTableImportEntries;

			// Call the common read 
			APIResponseInfo oTableData = GetTableData(oTableProcessParam);
			if (oTableData == null)
			{
				oApptioElementDetails.ErrorResponse = ApptioCommon.msgErrTableMetaInfoRead.Tr();
				return oApptioElementDetails;
			}
			oApptioElementDetails = ProcessTableMetaInfoResponse(oTableData);

			return oApptioElementDetails;
		}

        #region private methods

        /// <summary>
        /// Makes one ApptioElement per row of the first DataSet table from its TableNames column; a
        /// non-blank ReadErrorMessage returns that error with an empty list instead.
        /// </summary>
        private ApptioElementDetails ProcessTableListResponse(APIResponseInfo anResponse)
        {
            ApptioElementDetails apptioTableInfo = new ApptioElementDetails();
            string sErrMsg = ReadErrorMessage(anResponse);
            if (!string.IsNullOrWhiteSpace(sErrMsg))
            {
                apptioTableInfo.ErrorResponse = sErrMsg;
                return apptioTableInfo;
            }
            string sColName = "TableNames";
            apptioTableInfo.ApptioTables = new List<ApptioElement>();
            foreach (DataRow drRow in anResponse.Data?.Tables[0].Rows)
            {
                string sAptioTableName = drRow[sColName].ToString();
                ApptioElement apptioTableDetails = new ApptioElement { Name = sAptioTableName };
                apptioTableInfo.ApptioTables.Add(apptioTableDetails);

            }
            return apptioTableInfo;
        }
    
        /// <summary>
        /// Prepares the parameters for a version read and returns the same object: fill a missing
        /// period and period list from project settings, normalize the period through
        /// GetDefaultTimePeriod, locate it in lstTimePeriods, record the range in InternalParams
        /// and build the entry list. A blank normalized period or one not in the list returns early
        /// with ImportEntries unchanged.
        /// </summary>
        private ApptioElementProcessingParams InitializeForVersioningCall(ApptioElementProcessingParams anTableParams)
        {
            if (string.IsNullOrWhiteSpace(anTableParams.SReadPeriod))
            {
                // Both SReadPeriod and lstTimePeriods come from project settings here; when the
                // caller supplied SReadPeriod, lstTimePeriods must already be set because it is
                // searched below.
                ApptioProjectSettings oProjectSettings = GetProjectSettings(anTableParams.SelDbConRef, out string sErrMsg);
                anTableParams.SReadPeriod = oProjectSettings.DefaultTimePeriod;
                anTableParams.lstTimePeriods = oProjectSettings.AvailableTimePeriods;
            }

            // Verify whether the time period selected is right
            string sReadTimePeriod = GetDefaultTimePeriod(anTableParams.SelDbConRef, anTableParams.SReadPeriod, out string sErrMsg1);
            if (string.IsNullOrWhiteSpace(sReadTimePeriod))
            {
                // Error occured
                return anTableParams;
            }
            anTableParams.SReadPeriod = sReadTimePeriod;

            // Find the required time period index.
            int iStartCount = anTableParams.lstTimePeriods.FindIndex(item => item.Equals(anTableParams.SReadPeriod, StringComparison.OrdinalIgnoreCase));
            // Index of the read period, matched case-insensitively; -1 returns early. Example: 12
            // periods with the read period at index 3 give StartCount 3 and EndCount 12 + 1 - 3 =
            // 10.
            if (iStartCount < 0) return anTableParams;   // Requested time period not found in the monthlist.

            // Get the range in the same sequence as the monthlist (Sequence is designeld that way)
            int iEndCount = anTableParams.lstTimePeriods.Count + 1 - iStartCount;   // +1 for tracking the column name in the versioning table which starts with 1.

            // Add Internal parameters (Not Part of the implementation)
            anTableParams.InternalParams = new ElementProcessingParamsInternal { StartCount = iStartCount, EndCount = iEndCount };

            // The four other entries are switched off; TableVersionInfo is added last without an
            // IsActive value and holds the per-period mappings for every period, not only the
            // recorded range.
            List<ImportEntry> oImportEntries = new List<ImportEntry>();
            ImportEntry anImportEnt = new() { Name = "TableColumnData", IsActive = false };
            oImportEntries.Add(anImportEnt);
            anImportEnt = new() { Name = "TableMetaInfo", IsActive = false };
            oImportEntries.Add(anImportEnt);
            anImportEnt = new() { Name = "TableRowData", IsActive = false };
            oImportEntries.Add(anImportEnt);
            anImportEnt = new() { Name = "TableResponseMessage", IsActive = false };
            oImportEntries.Add(anImportEnt);

            anImportEnt = new ImportEntry { Name = "TableVersionInfo" };
            anImportEnt.Property = new List<Property>();
            // Pre-incremented inside the lambda, so the first period maps to column 1 and column 0
            // is never mapped. Example: periods P1, P2, P3 give paths table.data[0][1],
            // table.data[0][2] and table.data[0][3], all reading response row 0.
            int iColIdx = 0;
            anTableParams.lstTimePeriods.ForEach(
                (item) =>
                {
                    // Each period name becomes a string property of size 256 taken from the
                    // response.
                    Property oProperty = new() { DataType = AlfaValueType.String.ToString(), Name = item, Path = $"table.data[{0}][{++iColIdx}]", Size = "256", From = "Response" };
                    anImportEnt.Property.Add(oProperty);
                }
                );
            oImportEntries.Add(anImportEnt);
            anTableParams.ImportEntries = oImportEntries;

            return anTableParams;
        }

        /// <summary>
        /// Flattens the TableVersionInfo table into a list: every non-blank cell is added in
        /// row-then-column order, except those in the BriritorID, Path, ConfigPath and ParentPath
        /// columns, matched case-insensitively.
        /// </summary>
        private ApptioTableVersionedDetails ProcessTableVersionInfoResponse(APIResponseInfo anResponse)
        {
            ApptioTableVersionedDetails TableVersionInfo = new ApptioTableVersionedDetails
            {
                LstVersionedPeriod = new List<string>()
            };
            // A service error is returned before any data is looked at.
            string sErrMsg = ReadErrorMessage(anResponse);
            if (!string.IsNullOrWhiteSpace(sErrMsg))
            {
                TableVersionInfo.ErrorResponse = sErrMsg;
                return TableVersionInfo;
            }
            // A response without a TableVersionInfo table returns the localized not-found message
            // with that table name filled in.
            if (!anResponse.Data.Tables.Contains("TableVersionInfo"))
            {
                TableVersionInfo.ErrorResponse = string.Format(ApptioCommon.msgTableNotFound.Tr(), "TableVersionInfo");
                return TableVersionInfo;
            }
            DataRowCollection drVersioningRows = anResponse.Data?.Tables["TableVersionInfo"].Rows;
            DataColumnCollection dcTableColumns = anResponse.Data?.Tables["TableVersionInfo"].Columns;

            if (drVersioningRows != null && dcTableColumns != null)
                foreach (DataRow drVersioning in drVersioningRows)
                {
                    foreach (DataColumn dcCol in dcTableColumns)
                    {
                        string sData = drVersioning[dcCol].ToString();
                        if (!(String.Equals(dcCol.ColumnName, "BriritorID", StringComparison.OrdinalIgnoreCase)
                            || String.Equals(dcCol.ColumnName, "Path", StringComparison.OrdinalIgnoreCase)
                            || String.Equals(dcCol.ColumnName, "ConfigPath", StringComparison.OrdinalIgnoreCase)
                            || String.Equals(dcCol.ColumnName, "ParentPath", StringComparison.OrdinalIgnoreCase)
                            || String.IsNullOrWhiteSpace(sData))) TableVersionInfo.LstVersionedPeriod.Add(sData);
                    }
                }
            return TableVersionInfo;
        }
        #endregion private methods
    }
}
