/*
 * Gathers the names, keys, format templates, date patterns and user-facing messages shared across
 * the Apptio extension. ApptioConstants holds configuration and data-path names, property and
 * column keys, event parameter keys and global names. ApptioCommon holds message texts, many of
 * them composite formats with {0}-style placeholders that callers fill through string.Format. The
 * static field initializers, including every translation call, run once when each class is first
 * used, not on every access. A format string must get at least as many arguments as its highest
 * placeholder index needs, or string.Format throws FormatException.
 */
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.Apptio
{
    /// <summary>
    /// This class holds all the constants for Apptio configuration settings.
    /// </summary>
    public static class ApptioConstants
    {
        #region Configuration filename
        /// <summary>
        /// ApptioConfigHandler passes this to CommonUtils.GetXmlObject to load the configuration
        /// and also puts it into its not-found and parse-error messages. As a const, its text is
        /// compiled into callers, so changing it means rebuilding them.
        /// </summary>
        public const string ConfigName = "ApptioConfig"; //Configuration file name. Used to read additional configurations.
        #endregion

        #region ConfigValues
        public const string ApptioEnvironmentEnum = "ApptioEnvironment";
        public const string ApptioFetchType = "ApptioElementTypes";
        #endregion

        #region ApplicationBranch Details
        /// <summary>
        /// A static field rather than a const, so its value is read at run time.
        /// </summary>
        public static string ApptioDBCon_ClassName = "Apptio_DBConnection";
        /// <summary>
        /// Each AlfaStrValue pairs a key with display text. The first five here translate their
        /// text through Tr.Translate, while the later ones use the same untranslated literal for
        /// both key and text.
        /// </summary>
        public static AlfaStrValue ApptioDBCon_Property_Environment = new AlfaStrValue("Environment", Tr.Translate("Environment"));
        public static AlfaStrValue ApptioDBCon_Property_Id = new AlfaStrValue("ID", Tr.Translate("ID"));
        public static AlfaStrValue ApptioDBCon_Property_Name = new AlfaStrValue("Name", Tr.Translate("Name"));
        public static AlfaStrValue ApptioDBCon_Property_EnvName = new AlfaStrValue("EnvironmentName", Tr.Translate("Environment Name"));
        public static AlfaStrValue ApptioDBCon_Property_ApplicationName = new AlfaStrValue("ApplicationName", Tr.Translate("Application Name"));
        public static AlfaStrValue ApptioDBCon_Property_EnvironmentID = new AlfaStrValue("EnvironmentID", "EnvironmentID");
        public static AlfaStrValue ApptioDBCon_Property_DataTransferName = new AlfaStrValue("DataTransferName", "DataTransferName");
        public static AlfaStrValue ApptioDBCon_Property_ProjectSettings = new AlfaStrValue("ProjectSettings", "ProjectSettings");
        public static AlfaStrValue ApptioDBCon_Property_AppBranches = new AlfaStrValue("ApplicationBranch", "ApplicationBranch");
        /// <summary>
        /// Key and display text differ: the key has an underscore and the display text has a space.
        /// </summary>
        public static AlfaStrValue ApptioDBCon_Property_LastUpdate = new AlfaStrValue("LAST_UPDATE", "LAST UPDATE");

        /// <summary>
        /// Example: string.Format with "Dev" and "Main" gives "-Dev_(Main)".
        /// </summary>
        public const string ApptioAppBranchFormat = "-{0}_({1})";
        #endregion

        // Constant values.
        public static List<string> SupportedComponentTypes = new List<string>() { "Table", "Ad Hoc Component" };//These are the ones that can be exported to Apptio.

        /// <summary>
        /// Two index placeholders; for example, formatting with 3 and 5 gives "table.data[3][5]".
        /// </summary>
        public const string ReadingDataPath = "table.data[{0}][{1}]";
        /// <summary>
        /// The first placeholder sits inside single quotes, so it becomes a quoted key: "Cost" and
        /// 2 give "Data['Cost'][2]".
        /// </summary>
        public const string ReadingDataPath_All = "Data['{0}'][{1}]";
        /// <summary>
        /// Has no placeholders; the [*] stands for every element of table.data.
        /// </summary>
        public const string ReadingDataPath_Report = "table.data[*]";
        /// <summary>
        /// Names come in Table and Report pairs, covering row data, column data and meta
        /// information; only tables also have version info and a response-message name.
        /// </summary>
        public const string DataTableName = "TableRowData";
        public const string DataReportName = "ReportRowData";
        public const string DataTableColumns = "TableColumnData";
        public const string DataReportColumns = "ReportColumnData";
        public const string DataTableMetaInfo = "TableMetaInfo";
        public const string DataTableVersionInfo = "TableVersionInfo";
        public const string DataReportMetaInfo = "ReportMetaInfo";
        public const string DataTableResMesg = "TableResponseMessage";
        /// <summary>
        /// Together with ResponseReadSectionHeader, names the response parts that are read.
        /// </summary>
        public const string ResponseReadSection = "Response";
        /// <summary>
        /// In .NET custom formats, "/" is the culture's date separator, so formatting or parsing
        /// under a culture with another separator changes the result unless an invariant culture is
        /// used.
        /// </summary>
        public const string DefaultDateFormat = "M/dd/yyyy"; // This is shared by Apptio and hence is a fixed format.
        /// <summary>
        /// These names share an "x" prefix, which sets them apart from the other names here.
        /// </summary>
        public const string DataDate_From = "xDataDate_From";
        public const string DataDate_To = "xDataDate_To";
        public const string ExportTimePeriod = "xExportTimePeriod";
        public const string FormattedColumn_Date = "xColumn_Date";
        public const string FormattedColumn_DateValue = "xColumn_Value";
        public const string ResponseReadSectionHeader = "Header";

        // General
        public static string[] arrDateFormats = new string[] {"M/d/yyyy h:mm:ss tt", "M/d/yyyy", "M/d/yyyy h:mm tt", "M/d/yyyy", "MM/dd/yyyy hh:mm:ss", "MM/dd/yyyy", "M/d/yyyy h:mm:ss", "M/d/yyyy",
                                                                "M/d/yyyy hh:mm tt", "M/d/yyyy", "M/d/yyyy hh tt", "M/d/yyyy", "M/d/yyyy h:mm", "M/d/yyyy", "M/d/yyyy h:mm", "M/d/yyyy",
                                                                "MM/dd/yyyy hh:mm", "MM/dd/yyyy", "M/dd/yyyy hh:mm", "M/dd/yyyy", "M/dd/yyyy", "M/dd/yy", "yy-MMM", "M/d/yyyy",
                                                                "M/d/yy", "MM/dd/yyyy", "MM/dd/yy", "yyyy-MM-dd","yyyy-MM-dd HH:mm:ss","MMMM dd, yyyy","MMM:yyyy"};
        /// <summary>
        /// Two fiscal-year markers: one preceded by a colon and one by a space.
        /// </summary>
        public const string FinancialYearFy = ":FY";
        public const string FinancialYearFy_WithSpace = " FY";
        /// <summary>
        /// "MMM" yields the culture's abbreviated month name, so its text depends on the culture
        /// used.
        /// </summary>
        public const string Month3LetterFormat = "MMM";

        public const string ReportViewPathFinder = "/.View";
        /// <summary>
        /// Paging parameter names: the starting row and the number of rows.
        /// </summary>
        public const string StartingRow = "startingRow";
        public const string RowCount = "rowCount";
        public const string Trend_Append = "TREND_APPEND";
        /// <summary>
        /// These three keys are read from the task event's Parameters in
        /// Apptio_ADIFExportTaskEventHandler.OnExecuteStatusCheck. The leading "@" is part of each
        /// key, so whoever writes those parameters must use the identical text.
        /// </summary>
        public const string UploadProcessID = "@UploadProcessID";
        public const string UploadGroupID = "@UploadGroupID";
        public const string DBConRef = "@DBConRef";
        public const int DefaultStringColSize = 256;
        public const int MaxRowCountSupported = 25000;
        public const int MaxRowCounts = 10;

        // UI Related
        public const string ctrl_htmProcessingMessage = "htmProcessingMessage";
        /// <summary>
        /// Column keys stay fixed while their display names are translated through ExtensionsTr.Tr.
        /// </summary>
        public static AlfaStrValue anColName_EntryName = new AlfaStrValue("ApptioEntryName", ExtensionsTr.Tr("Entry Name"));
        public static AlfaStrValue anColName_EntryStatus = new AlfaStrValue("ApptioEntryStatus", ExtensionsTr.Tr("Entry Status"));
        public static AlfaStrValue anColName_EntryType = new AlfaStrValue("EntryType", ExtensionsTr.Tr("Type of Import Entry"));
        /// <summary>
        /// The key is spelled "ApptioDBConNam" and must be matched exactly as written.
        /// </summary>
        public static AlfaStrValue anColName_DBConnectionName = new AlfaStrValue("ApptioDBConNam", ExtensionsTr.Tr("Database Connection"));
        public static string glob_ApptioTableToCreate = "ApptioTableToCreate";

        public static string glob_ApptioDBConnection = "ApptioDBConnection";
        public static string glob_ApptioConnector = "ApptioConnector";
        /// <summary>
        /// The field names and stored values cross over here: glob_ApptioCurrentTableInfo holds
        /// "ApptioSelTableInfo", while glob_ApptioCurTableInfo holds "ApptioCurrentTableInfo".
        /// Lookups go by the stored value.
        /// </summary>
        public static string glob_ApptioCurrentTableInfo = "ApptioSelTableInfo";
        public static string glob_ApptioListofEntries = "ApptioTablesEntries";
        public static string glob_ApptioCurTableInfo = "ApptioCurrentTableInfo";
        /// <summary>
        /// Two distinct names, one plain and one for net change.
        /// </summary>
        public static string glob_BriritorReport = "BriritorReport";
        public static string glob_BriritorReportNetChange = "BriritorReportNetchange";

        // Time Period Constants
        public static List<string> g_lstQuarterCons = new List<string>() { "Q1", "Q2", "Q3", "Q4" };
        /// <summary>
        /// Like the quarter list above, the tokens are in period order, so a token's index gives
        /// its position within the year.
        /// </summary>
        public static List<string> g_lstHalfYearCons = new List<string>() { "H1", "H2" };

        // Apptio Time Period Types
        public static AlfaStrValue ApptioDataType_Gregorican = new AlfaStrValue(ApptioDateFieldType.Gregorian.GetEnumName<ApptioDateFieldType>(), "Gregorian");
        /// <summary>
        /// As with the Gregorian entry, the key comes from the ApptioDateFieldType member through
        /// GetEnumName, and the display text is a fixed, untranslated literal.
        /// </summary>
        public static AlfaStrValue ApptioDataType_Fiscal = new AlfaStrValue(ApptioDateFieldType.Fiscal.GetEnumName<ApptioDateFieldType>(), "Fiscal");
        public static AlfaStrValue ApptioDataType_None = new AlfaStrValue(ApptioDateFieldType.None.GetEnumName<ApptioDateFieldType>(), "None");


    }

    /// <summary>
    /// The user-facing messages. Texts up to msgWar-style names are translated once through the
    /// Translate extension at class initialization; the later ones go through ExtensionsTr.Tr. The
    /// constant below holds the same text as ApptioConstants.ctrl_htmProcessingMessage.
    /// </summary>
    public static class ApptioCommon
    {
        /// <summary>
        /// The views' processing-message control, which the entry handlers show their messages in.
        /// </summary>
        public const string _processingMessageCtrlName = "htmProcessingMessage";
        // Messages - General
        public static string msgInvalidXMLObject = "The XML object '{0}' cannot be found.".Translate();
        /// <summary>
        /// ReadConfigurationFile fills {0} with the unexpanded variable names joined by ", ", for
        /// example "a, b".
        /// </summary>
        public static string msgInvalidServerVariables = "Invalid server variable(s) found in the configuration: {0}.".Translate();
        /// <summary>
        /// Ends in ": " because ReadConfigurationFile appends the combined exception messages
        /// directly after the formatted text.
        /// </summary>
        public static string msgErrorParsingXMLObject = "Error while parsing the XML object {0} : ".Translate();
        public static readonly string SCHEMAENTRY_INFO_UPDTEDENTRY = "The ADIF scheme has been successfully updated. You must execute the Reread Meta-Model functionality in order to proceed.".Translate();
        public static readonly string msgSelectedDBConnectionNA = "Could not find the details for selected Dataconnection.".Translate();
        /// <summary>
        /// {0} takes the time period that was looked up.
        /// </summary>
        public static readonly string msgTimePeriodNotFound = "Time period {0} could not be found in project settings.".Translate();
        public static readonly string msgTableDataNotUpdated = "Table {0} in Apptio has no new updates after last fetch.".Translate();
        public static readonly string msgTableNotFound = "Required table {0} not found in the processed resonse.".Translate();
        public static readonly string msgTableVersionInfoReadError = "Error while reading table versioning information.".Translate();
        public static readonly string msgTableVersionInfoReadInfo = "Versioning happend on the table {0}, so data from the same cannot be fetched.".Translate();
        public static readonly string msgNoTableDetailsFoundInfo = "No table details available for selected table.".Translate();
        public static readonly string msgTableRowsExceedMaxLimit = "Selected table rows exceeds maximum limit and hence the processing may run for several hours.".Translate();
        /// <summary>
        /// Apptio_ADIFExportTaskEventHandler fills the three placeholders with the process ID, the
        /// status code and the calculation status session ID, in that order.
        /// </summary>
        public static readonly string msgUploadStatus = "Check the status of the following:  processID : {0} - {1}, groupID : {2}".Translate();
        public static readonly string msgEnviornmentError = "The following specified environment was not found or user does not have access: {0}".Translate();
        public static readonly string msgEnviornmentInfo = "Specified environment {0} is good to proceed.".Translate();
        public static readonly string msgExportFileCreation = "Could not create uploadable export file.".Translate();
        /// <summary>
        /// Two placeholders: the Apptio process ID and the group session ID.
        /// </summary>
        public static readonly string msgExecutionSchedule = "The following is scheduled for execution: Apptio processID : {0}, groupSessionID : {1}".Translate();
        public static readonly string msgNoValidTimePeriod = "There are no valid time period for {0} to fetch data.".Translate();
        public static readonly string msgReadEntryError = "Execution stopped as reading entry information failed.".Translate();
        public static readonly string msgReadEntryInfoError = "Could read one or more entry information to execute.".Translate();
        public static readonly string msgJsonCreateError = "Failed to create json file.".Translate();
        public static readonly string msgAdifWarning = "Modifying an existing Apptio ADIF scheme using the Apptio Assistant may make the ADIF scheme unusable. Are you sure that you want to modify the ADIF scheme via the Assistant?".Translate();
        public static readonly string msgDataNotAvailable = "No data avalilable for display".Translate();
        public static readonly string msgReportsNotAvailable = "No reports have been found matching the specified values for the Type and Category attributes.".Translate();
        public static readonly string msgReportsNADisplay = "No reports are available to display".Translate();
        public static readonly string msgErrTableRead = "Error in reading table column details.".Translate();
        public static readonly string msgErrTableMetaInfoRead = "Error in reading table metainformation details.".Translate();
        public static readonly string msgErrTableVersion = "Error in reading table versioning details.".Translate();
        public static readonly string msgErrExport = "Error occurred while exporting to Apptio.".Translate();
        public static readonly string msgInfo_ReportComponentNA = "Selected component details are not available.".Translate();
        /// <summary>
        /// {0} names the field the user still has to select.
        /// </summary>
        public static readonly string msgErr_SelectMandatoryField = "Select {0} to proceed.".Translate();
        /// <summary>
        /// {0} takes the list of invalid column names.
        /// </summary>
        public static readonly string msgErr_InvalidDBColNames = "Following Database Column names is/are invalid. {0}".Translate();
        public static readonly string msgInfo_NoReportRecordsFound = ExtensionsTr.Tr("Could not fetch reports details for selected Dataconnection.");
        public static readonly string msgInfo_NoTableRecordsFound = ExtensionsTr.Tr("Could not read Apptio Tables list.");
        public static readonly string msgInfo_CannotReadTableDetails = ExtensionsTr.Tr("Could not read Apptio Tables details.");
        public static readonly string msgInfo_SelectDbConnectionToProceed = ExtensionsTr.Tr("Select connection details to proceed.");
        /// <summary>
        /// Like the other ExtensionsTr.Tr texts from here on, this is translated once when the
        /// class initializes.
        /// </summary>
        public static readonly string msgWar_CouldNotReadEntry = ExtensionsTr.Tr("Could not read entry information for {0} to execute.");
        public static readonly string msgWar_EntryInactive = ExtensionsTr.Tr("Entry {0} is inactive.");
        /// <summary>
        /// Apptio_ADIFExportTaskEventHandler logs and returns this when the parameters, the event
        /// or its reference are missing, or when the process ID or connection reference is blank.
        /// </summary>
        public static readonly string msgInfo_ExportStatusNoArgs = ExtensionsTr.Tr("Did not receive required arguments to execute, export status check.");
        public static readonly string msgError_ReadDataConfig = ExtensionsTr.Tr("Error in reading DataTransferMapping from configuration.");
        public static readonly string msgError_ReadDataConnection = ExtensionsTr.Tr("Could not find the details for selected Dataconnection.");
        public static readonly string msgInfo_NoDetailsAvailable = ExtensionsTr.Tr("No details available for selected entry.");
        /// <summary>
        /// {0} names the kind of Apptio item to select.
        /// </summary>
        public static readonly string msgInfo_SelectToCreateEntry = ExtensionsTr.Tr("Select Apptio {0} to Create Entry");
        public static readonly string msgWarning_FiscalMonthNotMatch = ExtensionsTr.Tr("Fiscal month definition between Briritor and Apptio does not match.");
        /// <summary>
        /// Two placeholders joined by an underscore; for example, "Cost" and "Q1" give "No data
        /// available for Cost_Q1".
        /// </summary>
        public static readonly string msgWarning_NoRecordsOnFetch = ExtensionsTr.Tr("No data available for {0}_{1}");
    }
}
