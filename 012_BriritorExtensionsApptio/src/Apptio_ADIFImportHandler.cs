/*
 * Pulls table or report rows from a remote service for each entry of an XML import set and saves
 * them as numbered JSON files in the given directory. For each entry, ImportApptioTableData reads
 * the execution instructions, builds the column layout, and opens connectors. It then picks the
 * time-period windows to read, fetches pages in parallel and reformats date and money columns
 * before writing files. For entries of the unique-bucket fetch type, ProcessResForUnqiue reads
 * those files back, drops repeated rows and rewrites the result in chunks. _iThreadCount and
 * _iPageSize are assigned per entry inside ImportApptioTableData, and every parallel helper reads
 * them, so the helpers run only after that assignment.
 */
namespace Briritor.Extensions.Apptio
{
    using Briritor.Extensions.APIIntegration;
    using Briritor.Extensions.Helpers;
    using QuanoLix;
    using AlfaCore;
    using ITPlanSolution;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml.Linq;

    [AlfaClass("ADIF_ImportHandler")]
    public class Apptio_ADIFImportHandler : AlfaExecutable
    {
        /// <summary>
        /// Used as MaxDegreeOfParallelism in every Parallel.ForEach here. Before the first entry
        /// sets it, -1 means no limit on parallelism.
        /// </summary>
        private int _iThreadCount = -1;
        /// <summary>
        /// Used as the range size for Partitioner.Create in UpdateFieldValues. Partitioner.Create
        /// throws when the range size is zero or negative, so it must hold a positive value from
        /// the connector before rows are processed.
        /// </summary>
        private int _iPageSize = -1;
        /// <summary>
        /// Fixed chunk size for scanning stored rows in CheckForDuplicateRow. For example, 12000
        /// stored rows split into the ranges 0-5000, 5000-10000 and 10000-12000.
        /// </summary>
        private int _iPageSizeDuplicationCheck = 5000;
        /// <summary>
        /// Handles one import set. Any other kind of entry object, or a set with no entries,
        /// returns without doing anything. Entries are processed in order, and each one writes its
        /// own files into aDir. A failure anywhere inside the loop is wrapped and rethrown, which
        /// ends the whole import rather than just the current entry.
        /// </summary>
        [AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]
        public void ImportApptioTableData(ADIF_Import anImport, object anImportEntry, string aDir)
        {
            // Declared outside the try block, but only assigned inside the loop when a connection
            // reference changes.
            ApptioReportConnector anApptioReportCon;
            MonetaryManagerDef anMonMgrDef;

            // The as-cast yields null for any other entry type, which the next check turns into an
            // early return.
            ADIF_XmlImportSet anImportSet = anImportEntry as ADIF_XmlImportSet;

            if (anImportSet == null)
                return;
            if (anImportSet.Entries == null || anImportSet.Entries.Count <= 0)
                return;

            // Shared by every entry and period for the whole call. Each page is stored under its
            // entry's import table name, replacing the earlier table of that name. Tables stored
            // under other names by earlier entries stay in it and are saved again with every later
            // file.
            DataSet anOutputFileDs = new DataSet();
            // Counts written files across all entries. Starting at -1 makes the first file carry
            // counter 0. If it is still -1 after the loop, nothing was written and the environment
            // error is logged.
            int iEntryToExecute = -1;

            string sFileName = anImportSet.ImportFile;

            try
            {
                // Starts empty, so the first entry with a real connection reference always creates
                // connectors.
                AlfaReference anApptioDBConRef = AlfaReference.Empty;
                ApptioTableConnector anApptioTableCon = null;
                anApptioReportCon = null;

                DateTime dtUpdateTime = anImportSet.Scheme.TechInfo.TechLastUpdate;
                // The returned string is parsed later in GetTimePeriodToFetchTableData as the
                // cut-off for data-change checks. If it does not parse, DateTime.MinValue is used,
                // which counts as a first run.
                string sLastUpdate = CommonUtils.UpdateLastRunTime("ApptioConfig", anImportSet.Scheme?.Name, dtUpdateTime, Cntx.ModelSource, anImport.Arguments.GetUserArgsAsString(false));

                // Loaded once and shared by every entry. It supplies the fiscal-year start month
                // and the fiscal-year mapping used for fiscal date columns.
                anMonMgrDef = MonetaryManagerDef.GetDefinition(Cntx);

                foreach (ADIF_ImportEntry anCurEntry in (anImportSet.Entries))
                {
                    DateTime dtEntryStart = DateTime.UtcNow;
                    // Built before the null check. The ?. keeps it valid when the entry itself is
                    // null.
                    string sExecEntryErrorMsg = string.Format(ApptioCommon.msgWar_CouldNotReadEntry, anCurEntry?.Name);

                    // A null entry or empty instructions only logs a warning and moves on to the
                    // next entry.
                    if (anCurEntry == null || string.IsNullOrWhiteSpace(anCurEntry.ExecutionInstructions))
                    {
                        FileHelper.WriteLogs(sExecEntryErrorMsg, anImport.LogWriter, AlfaLogEntryType.WARNING, null);
                        continue;
                    }

                    if (!anCurEntry.IsActive)
                    {
                        FileHelper.WriteLogs(string.Format(ApptioCommon.msgWar_EntryInactive, anCurEntry?.Name), anImport.LogWriter, AlfaLogEntryType.WARNING, null);
                        continue;
                    }

                    // The XML instructions carry the element to read: its connection reference,
                    // columns, fetch type and whether it is a report or a table.
                    AdifExecutionInfo anExecInfo = XmlSerializableUtils.DeserializeFromXml<AdifExecutionInfo>(anCurEntry.ExecutionInstructions);

                    String sTableName = anCurEntry.ImportTable;

                    // Instructions that fail to yield an element skip the entry with the same read
                    // warning used for empty instructions.
                    if (anExecInfo?.anApptioTable == null)
                    {
                        FileHelper.WriteLogs(sExecEntryErrorMsg, anImport.LogWriter, AlfaLogEntryType.WARNING, null);
                        continue;
                    }

                    // The last item of this list is the row-data layout; MakeAPICall relies on
                    // that position.
                    List<ImportEntry> lstImportEntry = CreateImportEntry(anExecInfo.anApptioTable);

                    //// update readline configuration
                    AlfaReference anDBConRef = anExecInfo.anApptioTable.dbConRef;

                    // Connectors are rebuilt only when the reference differs from the previous
                    // entry's, so consecutive entries on the same connection reuse them.
                    if (!anApptioDBConRef.Equals(anDBConRef))
                    {
                        anApptioDBConRef = anDBConRef;
                        anApptioTableCon = new ApptioTableConnector(Cntx, anDBConRef);
                        anApptioReportCon = new ApptioReportConnector(Cntx, anDBConRef);
                    }

                    // This return ends the whole import, not just this entry. It happens when an
                    // entry's reference equals AlfaReference.Empty, because then no connector has
                    // been created yet.
                    if (anApptioTableCon == null || anApptioReportCon == null)
                        return;

                    // Both values are re-read for each entry and overwrite the fields that the
                    // parallel helpers read.
                    _iThreadCount = anApptioReportCon.GetImportThreadCount();
                    _iPageSize = anApptioReportCon.GetImportPageSize();

                    // A fiscal month mismatch is only reported; the entry is still imported.
                    if (!ValidateFiscalMonth(anMonMgrDef, anDBConRef, anApptioTableCon))
                    {
                        FileHelper.WriteLogs(ApptioCommon.msgWarning_FiscalMonthNotMatch.Tr(), anImport.LogWriter, AlfaLogEntryType.WARNING, null);
                    }

                    (List<string> lstPeriodRange, string sDefaultPeriod) = GetTimePeriods(anDBConRef, anApptioTableCon);

                    // Read version info only for Incremental data fetch
                    // Checking version info only for table components
                    if (VersionedTable(lstPeriodRange, sDefaultPeriod, anExecInfo, anApptioTableCon))
                    {
                        // A table that reports versioned periods is logged and skipped entirely.
                        // Reports never take this branch.
                        FileHelper.WriteLogs(string.Format(ApptioCommon.msgTableVersionInfoReadInfo.Tr(), anCurEntry.Name), anImport.LogWriter, AlfaLogEntryType.WARNING, null);
                        continue;
                    }

                    // Each item is a from/to period window. For tables, these windows are already
                    // filtered by update date and fetch settings.
                    List<ApptioElementProcessingParams> lstValidTable = GetTimePeriodToFetchTableData(sLastUpdate, anExecInfo, lstPeriodRange);

                    if (lstValidTable == null || lstValidTable.Count <= 0)
                    {
                        FileHelper.WriteLogs(string.Format(ApptioCommon.msgNoValidTimePeriod.Tr(), anCurEntry.Name), anImport.LogWriter, AlfaLogEntryType.WARNING, null);
                        continue;
                    }

                    // With a degree of 1, the period windows run one after another. The body below
                    // updates iEntryToExecute, andtJsonResponse and anOutputFileDs without locks.
                    int iThreadCount = 1;
                    // Maps each written file path to the row count of the table saved there.
                    // ProcessResForUnqiue uses the count to bound how many rows it reads back. Add
                    // would throw on a repeated path, but each path carries the increasing file
                    // counter.
                    Dictionary<string, int> andtJsonResponse = new Dictionary<string, int>();

                    Parallel.ForEach(lstValidTable, new ParallelOptions { MaxDegreeOfParallelism = iThreadCount }, (sTimeFrame) =>
                    {
                        DateTime dtSt = DateTime.UtcNow;

                        string sSelTableName = anExecInfo.anApptioTable.Name;

                        // A fresh parameter object per window. Reports read the report components
                        // and tables read table data, which also decides the response table name
                        // used in MakeAPICall.
                        ApptioElementProcessingParams anTableParams = new ApptioElementProcessingParams
                        {
                            SelDbConRef = anExecInfo.anApptioTable.dbConRef,
                            ElementName = sSelTableName,
                            ImportEntries = lstImportEntry,
                            SReadPeriod = sTimeFrame.SReadPeriod,
                            SReadPeriod_To = sTimeFrame.SReadPeriod_To,
                            ReadSection = (anExecInfo.anApptioTable.IsReport) ? ApptioElementReadSet.ReportComponents : ApptioElementReadSet.TableData,
                            ComponentID = anExecInfo.anApptioTable.Id,
                            sViewPath = anExecInfo.anApptioTable.Path,
                            bIsTable = !anExecInfo.anApptioTable.IsReport,
                        };

                        // -1 means the row count is unknown. MakeAPICall then fetches a single
                        // page of _iPageSize rows.
                        int iTotalRecords = -1;

                        // Apptio bug having null values in report
                        if (anExecInfo.anApptioTable.IsReport)
                        {
                            // Reports are probed first so their rows can be fetched in several
                            // page-sized ranges. Tables keep -1 and are fetched in one request.
                            iTotalRecords = FindReportTotalRecords(anTableParams, anApptioReportCon, _iPageSize);
                        }

                        // Returns one DataTable per page that came back with rows, already passed
                        // through UpdateFieldValues.
                        List<DataTable> lstDataTbl = MakeAPICall(anTableParams, anImport.LogWriter, anExecInfo.anApptioTable, anMonMgrDef, anCurEntry.DateFormat, iTotalRecords, _iPageSize);

                        if (lstDataTbl == null || lstDataTbl.Count <= 0)
                        {
                            FileHelper.WriteToLogHelper($"No data retrieved from API calls.", LogSubjects.General, LogHelperType.Info);
                            // Returning from the lambda skips only this window; the other windows
                            // still run.
                            return;
                        }

                        //// Finish all the downloads and write files at once in single thread
                        lstDataTbl.ForEach((anDataTb) =>
                        {
                            // Incremented before the file is written, so the first file gets
                            // counter 0.
                            iEntryToExecute++;
                            anDataTb.TableName = (sTableName == null) ? "" : sTableName;

                            // A DataSet rejects two tables with the same name. The previous page
                            // is removed, so each saved file carries only the current page under
                            // this entry's name.
                            if (anOutputFileDs.Tables.Contains(anDataTb.TableName))
                            {
                                anOutputFileDs.Tables.Remove(anDataTb.TableName);
                            }

                            anOutputFileDs.Tables.Add(anDataTb);
                            string sUndSc = string.Empty;

                            // Unique-bucket fetches add the cleaned read period to the file name.
                            // This keeps per-period files apart until ProcessResForUnqiue merges
                            // them.
                            if (anExecInfo.anApptioTable.FetchType == ApptioElementDataFetchType.FetchUniqueDataBucket)
                            {
                                sUndSc = "_" + FileHelper.RemoveSpecialCharactersFromFileName(sTimeFrame.SReadPeriod);
                            }

                            // The path that was written, or attempted, is returned even if saving
                            // failed, so it is always recorded below.
                            string sRes = CreateAdifFile(aDir, sFileName, sUndSc, iEntryToExecute, anOutputFileDs);

                            // Recorded for every page, so a window with three pages adds three
                            // paths.
                            andtJsonResponse.Add(sRes, anDataTb.Rows.Count);
                        });

                        TimeSpan timeSpan = DateTime.UtcNow.Subtract(dtSt);
                        FileHelper.WriteToLogHelper($"{anCurEntry.Name}-{sTimeFrame.SReadPeriod} executed in {timeSpan.TotalSeconds} seconds.", LogSubjects.General, LogHelperType.Info);
                    });

                    TimeSpan ts = DateTime.UtcNow.Subtract(dtEntryStart);
                    FileHelper.WriteToLogHelper($"Time to read the content from Apptio - {anCurEntry.Name} done in {ts.TotalSeconds} seconds.", LogSubjects.General, LogHelperType.Info);

                    // Does nothing unless the fetch type is unique-bucket. It needs
                    // andtJsonResponse to be complete, which is why it runs only after all windows
                    // have finished.
                    ProcessResForUnqiue(anExecInfo, andtJsonResponse, aDir, sFileName, sTableName);

                    ts = DateTime.UtcNow.Subtract(dtEntryStart);
                    FileHelper.WriteToLogHelper($"Complete execution for {anCurEntry.Name} done in {ts.TotalSeconds} seconds.", LogSubjects.General, LogHelperType.Info);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including ones gathered from the parallel loops, becomes a single
                // data-getter exception for the framework.
                throw new AlfaDataGetterException($"{ApptioCommon.msgReadEntryError.Tr()}", ex);
            }

            // The counter is still -1 only when no file was written across all entries.
            if (iEntryToExecute == -1)
            {
                FileHelper.WriteToLogHelper(string.Format(ApptioCommon.msgEnviornmentError, string.Empty), LogSubjects.General, LogHelperType.Error);
            }

            return;
        }

        /// <summary>
        /// Finds a row-count bound for a report by probing with a 5-row page at start offsets that
        /// double each time. The first probe starts at the configured page size, then each next one
        /// at twice the last, until a probe reports zero rows or an error. The last offset tried is
        /// returned. For example, with page size 1000, probes run at 1000, 2000 and 4000; if 4000
        /// reports zero rows, the result is 4000. MakeAPICall then reads 0-4000 as four 1000-row
        /// ranges. Each probe overwrites InternalParams on the caller's parameter object.
        /// </summary>
        private int FindReportTotalRecords(ApptioElementProcessingParams anTableParams, ApptioReportConnector anApptioReportCon, int iUserDefinedPageSize)
        {
            DateTime dtSt = DateTime.UtcNow;
            int iTotalRecords = -1;
            int iCountAvailable = iUserDefinedPageSize;
            int iCounter = -1;
            int iPageSize = 5;
            do
            {
                if (iCounter != -1)
                {
                    // Adding the counter to itself doubles it: 1000, 2000, 4000 and so on.
                    iCounter += iCounter;
                }
                else
                {
                    iCounter = iUserDefinedPageSize;
                }

                // The tiny page size keeps each probe cheap; only the row count from the meta info
                // is used.
                anTableParams.InternalParams = new ElementProcessingParamsInternal
                {
                    StartCount = iCounter,
                    PageSize = iPageSize,
                };

                // Temp workaround for 0 length reports
                APIResponseInfo anRepRes = anApptioReportCon.GetReportData(anTableParams);

                ApptioReportMetainfo anRepMetaInfo = anApptioReportCon.ReadMetaInfoResponse(anRepRes);

                // On an error the loop stops, and the offset of the failed probe becomes the
                // total. If the very first probe fails, the total equals the page size.
                if (!string.IsNullOrWhiteSpace(anRepMetaInfo.ErrorResponse))
                {
                    break;
                }

                // The row count of the probed page decides whether to double again. The loop ends
                // only when this reaches 0.
                iCountAvailable = anRepMetaInfo.iTableRowCount;
            }
            while (iCountAvailable != 0);

            iTotalRecords = iCounter;
            TimeSpan ts = DateTime.UtcNow.Subtract(dtSt);
            FileHelper.WriteToLogHelper($"Time to find number of records in the report {ts.TotalSeconds} seconds, having {iTotalRecords} records.", LogSubjects.General, LogHelperType.Info);
            return iTotalRecords;
        }

        /// <summary>
        /// Splits 0..iTotalRecordsToFetch into half-open ranges of iUserDefinedPageSize and
        /// requests each range in parallel. Each range that returns rows yields its own DataTable,
        /// after UpdateFieldValues has reformatted its dates and money values. Tables end up in the
        /// list in completion order, not range order. Ranges that fail or come back empty are
        /// logged and contribute nothing.
        /// </summary>
        private List<DataTable> MakeAPICall(ApptioElementProcessingParams anTableParams, ADIF_LogWriter anLogWriter, ApptioElement anApptioElment, MonetaryManagerDef anMonMgrDef, string sCurFormat, int iTotalRecordsToFetch, int iUserDefinedPageSize)
        {
            DateTime dtSt = DateTime.UtcNow;

            // With no known total there is one range, [0, page size). This is the case for every
            // table read, since only reports get a probed total.
            if (iTotalRecordsToFetch == -1)
            {
                iTotalRecordsToFetch = iUserDefinedPageSize;
            }

            // For example, total 4000 with page size 1000 gives the ranges [0,1000), [1000,2000),
            // [2000,3000) and [3000,4000).
            OrderablePartitioner<Tuple<int, int>> rangePartitioner = Partitioner.Create(0, iTotalRecordsToFetch, iUserDefinedPageSize);
            List<DataTable> lstDataTbl = new List<DataTable>();

            // Must match the row-data entry name chosen in CreateImportEntry, since the response
            // table with this name is the one read.
            string sReadTableName = anTableParams.bIsTable ? "TableRowData" : "ReportRowData";

            object oLockMe = new object();
            Parallel.ForEach(
                rangePartitioner,
                new ParallelOptions { MaxDegreeOfParallelism = _iThreadCount },
                (aRange, loopState) =>
                {
                    DataTable anDataTb = null;
                    APIResponseInfo anTableDataResponse = null;
                    // Each range sets InternalParams on its own Clone rather than on the shared
                    // anTableParams.
                    ApptioElementProcessingParams anChildProcParams = (ApptioElementProcessingParams)anTableParams.Clone();

                    if (anChildProcParams.bIsTable)
                    {
                        // A new connector per range, so threads do not share one connector object.
                        ApptioTableConnector anCon = new ApptioTableConnector(Cntx, anApptioElment.dbConRef);
                        anTableDataResponse = anCon.GetTableData(anChildProcParams);
                    }
                    else
                    {
                        ApptioReportConnector anCon = new ApptioReportConnector(Cntx, anApptioElment.dbConRef);
                        // Only report requests carry the range start and page size. Table requests
                        // send the parameters unchanged.
                        anChildProcParams.InternalParams = new ElementProcessingParamsInternal
                        {
                            StartCount = aRange.Item1,
                            PageSize = iUserDefinedPageSize,
                        };

                        anTableDataResponse = anCon.GetReportData(anChildProcParams);
                    }

                    // A null response, an error message or a missing row table skips just this
                    // range.
                    if (anTableDataResponse == null || !string.IsNullOrWhiteSpace(anTableDataResponse.ErrorMessage) || !anTableDataResponse.Data.Tables.Contains(sReadTableName))
                    {
                        FileHelper.WriteToLogHelper(anTableDataResponse?.ErrorMessage, LogSubjects.General, LogHelperType.Error);
                        return;
                    }

                    if (anDataTb == null)
                    {
                        // anDataTb is declared inside the lambda, so this always runs.
                        // DataTable.Clone copies the schema only, and rows are imported below.
                        anDataTb = anTableDataResponse.Data.Tables[sReadTableName].Clone();
                        anDataTb.TableName = sReadTableName;
                    }

                    // An empty page is reported both to the helper log and to the import log.
                    if (anTableDataResponse.Data.Tables[sReadTableName].Rows.Count <= 0)
                    {
                        FileHelper.WriteToLogHelper($"No data available for {anChildProcParams.ElementName}_{anChildProcParams.SReadPeriod} of page size range {aRange.Item1}-{iUserDefinedPageSize}", LogSubjects.General, LogHelperType.Warning);
                        FileHelper.WriteLogs(string.Format(ApptioCommon.msgWarning_NoRecordsOnFetch.Tr(), anChildProcParams.ElementName, anChildProcParams.SReadPeriod), anLogWriter, AlfaLogEntryType.WARNING, null);
                        return;
                    }

                    foreach (DataRow dtRow in anTableDataResponse.Data.Tables[sReadTableName].Rows)
                    {
                        anDataTb.ImportRow(dtRow);
                    }

                    if (anChildProcParams != null && anChildProcParams.ImportEntries.Count > 0 && anDataTb != null && anDataTb.Rows.Count > 0)
                    {
                        // Last() is the row-data entry, because CreateImportEntry adds it at the
                        // end. Its properties decide which columns get reformatted.
                        UpdateFieldValues(anDataTb, anChildProcParams.ImportEntries.Last(), sCurFormat, anApptioElment.TableColumns, anMonMgrDef);

                        // The list is shared by all ranges, so additions are serialized on
                        // oLockMe.
                        lock (oLockMe)
                            lstDataTbl.Add(anDataTb);
                    }
                });

            TimeSpan ts = DateTime.UtcNow.Subtract(dtSt);
            FileHelper.WriteToLogHelper($"Time to fetch all the records {ts.TotalSeconds} seconds.", LogSubjects.General, LogHelperType.Info);
            return lstDataTbl;
        }

        /// <summary>
        /// Builds the import layout for one element. Five section entries come first, and only the
        /// meta-info and report-column sections are active, and only for reports. The row-data
        /// entry comes last and has one property per configured column. Callers take the last item
        /// as the row-data layout, so new entries must be inserted before it.
        /// </summary>
        private List<ImportEntry> CreateImportEntry(ApptioElement anApptioTable)
        {
            List<ImportEntry> lstEntryInfo = new List<ImportEntry>();

            List<ApptioColumnInfo> lstColumns = anApptioTable.TableColumns;
            // The name must equal the response table name picked in MakeAPICall for the same
            // element kind.
            String sRowDataName = anApptioTable.IsReport ? "ReportRowData" : "TableRowData";

            ImportEntry anImportEnt = new ImportEntry
            {
                Name = "TableColumnData",
                IsActive = false,
            };
            lstEntryInfo.Add(anImportEnt);

            anImportEnt = new ImportEntry
            {
                Name = "TableMetaInfo",
                IsActive = anApptioTable.IsReport,
            };
            lstEntryInfo.Add(anImportEnt);

            anImportEnt = new ImportEntry
            {
                Name = "TableVersionInfo",
                IsActive = false,
            };
            lstEntryInfo.Add(anImportEnt);

            anImportEnt = new ImportEntry
            {
                Name = "TableResponseMessage",
                IsActive = false,
            };
            lstEntryInfo.Add(anImportEnt);

            anImportEnt = new ImportEntry
            {
                Name = "ReportColumnData",
                IsActive = anApptioTable.IsReport,
            };
            lstEntryInfo.Add(anImportEnt);

            anImportEnt = new ImportEntry
            {
                Name = sRowDataName,
            };

            anImportEnt.Property = new List<Property>();

            // Each column maps its own column name to the response path, with its type name and
            // size, read from the response body.
            lstColumns.ForEach((item) =>
            {
                Property anProperty = new Property
                {
                    DataType = EnumCommonExtensions.GetEnumName(item.eColType),
                    Name = item.BriritorColumnName,
                    Path = item.ApptioResponsePath,
                    Size = item.ColSize.ToString(),
                    From = "Response",
                    ActualColName = item.sColName,
                };

                bool bAdd = true;

                // The two date-range columns are dropped for unique-bucket fetches, so rows read
                // for different periods can compare equal. Otherwise they are kept but sourced
                // from the header instead of the response body.
                if (string.Equals(item.BriritorColumnName, "xDataDate_From", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.BriritorColumnName, "xDataDate_To", StringComparison.OrdinalIgnoreCase))
                {
                    if (anApptioTable.FetchType == ApptioElementDataFetchType.FetchUniqueDataBucket)
                    {
                        bAdd = false;
                    }

                    anProperty.From = "Header";
                }

                if (bAdd)
                {
                    anImportEnt.Property.Add(anProperty);
                }
            });

            lstEntryInfo.Add(anImportEnt);
            return lstEntryInfo;
        }

        /// <summary>
        /// Saves the DataSet as JSON and returns the target path. If saving throws, the error is
        /// logged and the path is still returned. A negative iFileCounter leaves the counter out of
        /// the name.
        /// </summary>
        private string CreateAdifFile(string sDir, string sFileName, string sFileNameAdd, int iFileCounter, DataSet anOutputFileDs)
        {
            string strRes = string.Empty;
            try
            {
                DateTime dtSt = DateTime.UtcNow;

                string sOpFileExtn, sFileNamePrt, sFileNameWoutExtn;
                FileHelper.GetFileNameDetails(sFileName, out sFileNamePrt, out sOpFileExtn, out sFileNameWoutExtn);

                // Whitespace-only suffixes are treated as no suffix.
                string sUndScr = string.IsNullOrWhiteSpace(sFileNameAdd) ? string.Empty : sFileNameAdd;

                // Parts are joined with no separator, so sDir must already end with one.
                strRes = $"{sDir}{sFileNameWoutExtn}{sUndScr}{sOpFileExtn}";

                if (iFileCounter >= 0)
                {
                    // For example, directory D, name part N, extension E, suffix _P and counter 3
                    // give D + N + _P + .3 + E.
                    strRes = $"{sDir}{sFileNameWoutExtn}{sUndScr}.{iFileCounter}{sOpFileExtn}";
                }

                JsonHelper.SerializeObjectToJSONAndSave(new DataContainer<DataSet>(anOutputFileDs), strRes);

                TimeSpan ts = DateTime.UtcNow.Subtract(dtSt);
                FileHelper.WriteToLogHelper($"Time to save JSON file {ts.TotalSeconds} seconds.", LogSubjects.General, LogHelperType.Info);
            }
            catch (Exception ex)
            {
                FileHelper.WriteToLogHelper(ApptioCommon.msgJsonCreateError.Tr() + ex.GetCombinedMessageFromAllExceptions(), LogSubjects.General, LogHelperType.Error);
            }

            return strRes;
        }

        /// <summary>
        /// Rewrites values in columns whose layout type is DateTime, String or Real. A value that
        /// parses with one of the known date formats is rewritten in sDestFormat, with fiscal
        /// columns moved to their fiscal year. Any other value that parses as a numeric real is
        /// replaced by its numeric datum. Rows are processed in _iPageSize chunks on copies, and
        /// then the table is cleared and refilled from those copies, so row order follows the order
        /// in which chunks finished.
        /// </summary>
        private void UpdateFieldValues(DataTable anDataTb, ImportEntry anImportEnt, string sDestFormat, List<ApptioColumnInfo> lstColumns, MonetaryManagerDef anMonMgrDef)
        {
            // An empty destination format disables all conversion, including the money step.
            if (anDataTb == null || anImportEnt == null || string.IsNullOrWhiteSpace(sDestFormat) || anImportEnt.Property == null)
                return;

            List<Property> lstDateCols = anImportEnt.Property.FindAll((item) => string.Equals(item.DataType, EnumCommonExtensions.GetEnumName(ADIF_DataType.DateTime), StringComparison.OrdinalIgnoreCase) || string.Equals(item.DataType, EnumCommonExtensions.GetEnumName(ADIF_DataType.String), StringComparison.OrdinalIgnoreCase) || string.Equals(item.DataType, EnumCommonExtensions.GetEnumName(ADIF_DataType.Real), StringComparison.OrdinalIgnoreCase));
            if (lstDateCols?.Count <= 0)
                return;

            List<int> iColIdxes = new List<int>();

            lstDateCols?.ForEach((item) =>
            {
                // Layout properties with no column of the same name in the table are ignored.
                int iColIdx = anDataTb.Columns.IndexOf(item.Name);
                if (iColIdx == -1)
                    return;

                iColIdxes.Add(iColIdx);
            });

            DateTime dtStart = DateTime.UtcNow;
            int iRowCount = anDataTb.Rows.Count;

            if (iRowCount <= 0)
                return;

            // Needs _iPageSize above zero. For example, 2500 rows with page size 1000 give chunks
            // of 1000, 1000 and 500.
            OrderablePartitioner<Tuple<int, int>> rangePartitioner = Partitioner.Create(0, iRowCount, _iPageSize);
            List<DataTable> lstDataTbl = new List<DataTable>();

            try
            {
                object oLockMe = new object();

                Parallel.ForEach(
                    rangePartitioner,
                    new ParallelOptions { MaxDegreeOfParallelism = _iThreadCount },
                    (aRange, loopState) =>
                    {
                        // Rows are copied into a per-chunk table, so the shared table is not
                        // written to while chunks run in parallel.
                        DataTable anDtblTemp = anDataTb.Clone();
                        for (int i = aRange.Item1; i < aRange.Item2; i++)
                        {
                            anDtblTemp.ImportRow(anDataTb.Rows[i]);
                        }

                        foreach (DataRow anDataRow in anDtblTemp.Rows)
                        {
                            iColIdxes.ForEach((iCols) =>
                            {
                                // The cast expects string cell values. An exception in any chunk
                                // ends the loop and is logged below. The table is then refilled
                                // only from chunks already added to lstDataTbl.
                                string sPrevVal = (anDataRow[iCols] != DBNull.Value) ? (string)anDataRow[iCols] : string.Empty;

                                string sColName = anDtblTemp.Columns[iCols].ColumnName;

                                if (DateTime.TryParseExact(sPrevVal, ApptioConstants.arrDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dtCurDate))
                                {
                                    //// Set calendar date
                                    ApptioColumnInfo anColInfo = lstColumns.Find((item) => string.Equals(item.BriritorColumnName, sColName, StringComparison.OrdinalIgnoreCase));
                                    // The calendar date is written first, and fiscal columns
                                    // overwrite it just below.
                                    anDataRow[iCols] = AlfaUtils.FormatDate(dtCurDate, sDestFormat);

                                    //// Calculate Fiscal dates - if the column is fiscal
                                    if (anColInfo.ApptioDateType == ApptioDateFieldType.Fiscal)
                                    {
                                        int iFYear = anMonMgrDef.GetFiscalYear((DateTime)dtCurDate);
                                        // Keeps the month and day and swaps in the fiscal year.
                                        // For example, 15 Mar 2024 with GetFiscalYear returning
                                        // 2025 becomes 15 Mar 2025 in sDestFormat.
                                        anDataRow[iCols] = AlfaUtils.FormatDate(new DateTime(iFYear, dtCurDate.Month, dtCurDate.Day), sDestFormat);
                                    }

                                    // A value read as a date skips the numeric step for this cell.
                                    return;
                                }

                                //// Money - write numaric value only
                                AlfaRealValue anRealVal = new AlfaRealValue();
                                // A value that is neither a date nor numeric is left unchanged.
                                anRealVal.Set(sPrevVal);

                                if (!AlfaValue.IsNullOrEmpty(anRealVal) && anRealVal.IsNumeric())
                                {
                                    anDataRow[iCols] = anRealVal.Datum;
                                }
                            });
                        }

                        if (anDtblTemp != null && anDtblTemp.Rows.Count > 0)
                        {
                            lock (oLockMe)
                                lstDataTbl.Add(anDtblTemp);
                        }
                    });
            }
            catch (Exception ex)
            {
                FileHelper.WriteToLogHelper(ex.GetCombinedMessageFromAllExceptions(), LogSubjects.General, LogHelperType.Error);
            }

            // Clearing before the refill leaves the caller's table object in place but holding
            // only the converted rows.
            anDataTb.Rows.Clear();

            lstDataTbl.ForEach((item) =>
            {
                if (item == null || item.Rows.Count <= 0)
                    return;

                foreach (DataRow dtRow in item.Rows)
                {
                    anDataTb.ImportRow(dtRow);
                }
            });

            TimeSpan ts = DateTime.UtcNow.Subtract(dtStart);
            FileHelper.WriteToLogHelper($"Time to process datetime columns in the table {ts.TotalSeconds} seconds.", LogSubjects.General, LogHelperType.Info);
        }

        /// <summary>
        /// Reads the project settings for the connection. It returns the periods to consider along
        /// with the default period. If settings cannot be read, the list is empty and the default
        /// is an empty string. If no available periods are listed, the list holds only the default
        /// period.
        /// </summary>
        private (List<string> lstPeriodRange, string sDefaultPeriod) GetTimePeriods(AlfaReference anConfRef, ApptioConnector anApptioCon)
        {
            List<string> lstUpdates = new List<string>();

            ApptioProjectSettings anProjSettings = anApptioCon.GetProjectSettings(anConfRef, out string sErrMsg);
            if (anProjSettings == null)
            {
                FileHelper.WriteToLogHelper("Cannot read project settings time period. " + sErrMsg, LogSubjects.General, LogHelperType.Warning);
                return (lstUpdates, string.Empty);
            }

            if (anProjSettings.AvailableTimePeriods == null || anProjSettings.AvailableTimePeriods.Count <= 0)
            {
                lstUpdates.Add(anProjSettings.DefaultTimePeriod);
            }
            else
            {
                lstUpdates.AddRange(anProjSettings.AvailableTimePeriods);
            }

            return (lstUpdates, anProjSettings.DefaultTimePeriod);
        }

        /// <summary>
        /// Turns the raw period list into from/to windows. The current-bucket filter is applied
        /// first. The last-update string is parsed, first with the current culture and then with
        /// the known exact formats; if both fail, it becomes DateTime.MinValue. Reports get one
        /// window per period, with from equal to to. Tables are filtered by meta info in
        /// GetTimeframedParams. A null result makes the caller skip the entry.
        /// </summary>
        private List<ApptioElementProcessingParams> GetTimePeriodToFetchTableData(string sLastUpdateDate, AdifExecutionInfo anExecInfo, List<string> lstTimePeriods)
        {
            if (anExecInfo == null)
                return null;

            //// update timeperiod
            lstTimePeriods = GetUpdatedTimePeriod(lstTimePeriods, anExecInfo);

            // An empty list, for example when no current-bucket period was found, ends here with
            // null.
            if (lstTimePeriods == null || lstTimePeriods.Count <= 0)
                return null;

            if (!DateTime.TryParse(sLastUpdateDate, out DateTime dtSchemeLastUpdate) && !DateTime.TryParseExact(sLastUpdateDate, ApptioConstants.arrDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtSchemeLastUpdate))
            {
                dtSchemeLastUpdate = DateTime.MinValue;
                FileHelper.WriteToLogHelper("Reading Scheme last update date - " + sLastUpdateDate + ".", LogSubjects.General, LogHelperType.Warning);
            }

            List<ApptioElementProcessingParams> lstUpdatedTimePeriods = new List<ApptioElementProcessingParams>();

            if (!anExecInfo.anApptioTable.IsReport)
            {
                lstUpdatedTimePeriods = GetTimeframedParams(sLastUpdateDate, anExecInfo, lstTimePeriods, dtSchemeLastUpdate);
            }
            else
            {
                lstTimePeriods.ForEach((item) =>
                {
                    ApptioElementProcessingParams anTempParams = new ApptioElementProcessingParams
                    {
                        SReadPeriod = item,
                        SReadPeriod_To = item,
                    };

                    lstUpdatedTimePeriods.Add(anTempParams);
                });
            }

            return lstUpdatedTimePeriods;
        }

        /// <summary>
        /// Reads each period's meta info in parallel blocks of five periods and keeps the selected
        /// element's entry per period. It then walks the periods in list order to build windows.
        /// When FetchOnlyForUpdatedTimePeriod is set, each period updated in the current month
        /// starts a window, and a window ends at the last non-updated period seen before the next
        /// start. For example, with periods A, B, C and D where only B and D are updated, the
        /// result is (B..C) and (D..D). Otherwise every period becomes its own window. Each window
        /// is also subject to ValidateLastUpdate.
        /// </summary>
        private List<ApptioElementProcessingParams> GetTimeframedParams(string sLastUpdateDate, AdifExecutionInfo anExecInfo, List<string> lstTimePeriods, DateTime dtSchemeLastUpdate)
        {
            string sSelTableName = anExecInfo.anApptioTable.Name;

            OrderablePartitioner<Tuple<int, int>> rangePartitioner = Partitioner.Create(0, lstTimePeriods.Count, 5);

            Dictionary<string, ApptioElement> andtTableMetaInfo = new Dictionary<string, ApptioElement>();
            object oLockMe = new object();

            DateTime dtSt = DateTime.UtcNow;

            Parallel.ForEach(
                rangePartitioner,
                new ParallelOptions { MaxDegreeOfParallelism = _iThreadCount },
                (aRange, loopState) =>
                {
                    for (int i = aRange.Item1; i < aRange.Item2; i++)
                    {
                        string sPeriod = lstTimePeriods[i];
                        AlfaReference anDBConRef = anExecInfo.anApptioTable.dbConRef;
                        // Connectors are built per period, so threads never share one connector
                        // object.
                        ApptioTableConnector anApptioTableCon = new ApptioTableConnector(Cntx, anDBConRef);
                        ApptioReportConnector anApptioRepCon = new ApptioReportConnector(Cntx, anDBConRef);

                        ApptioElementProcessingParams anPartMetaInfo = new ApptioElementProcessingParams
                        {
                            SelDbConRef = anDBConRef,
                            ElementName = sSelTableName,
                            SReadPeriod = sPeriod,
                            ReadSection = ApptioElementReadSet.MetaInfo,
                            ComponentID = anExecInfo.anApptioTable.Id,
                            sViewPath = anExecInfo.anApptioTable.Path,
                            bIsTable = !anExecInfo.anApptioTable.IsReport,
                        };

                        ApptioElementDetails anTables = (anExecInfo.anApptioTable.IsReport) ? anApptioRepCon.GetReportComponentData(anPartMetaInfo) : anApptioTableCon.GetTableMetaInfo(anPartMetaInfo);

                        if (anTables == null || !string.IsNullOrWhiteSpace(anTables.ErrorResponse))
                        {
                            FileHelper.WriteToLogHelper(anTables?.ErrorResponse ?? string.Empty, LogSubjects.General, LogHelperType.Info);
                            // An error for one period skips only that period; the rest of the
                            // block is still read.
                            continue;
                        }

                        if (anTables.ApptioTables.Count <= 0)
                            continue;

                        // The element is matched by name, ignoring case. A period whose meta info
                        // lacks it is skipped.
                        ApptioElement anSelTable = anTables.ApptioTables.FirstOrDefault((item) => string.Equals(item.Name, sSelTableName, StringComparison.OrdinalIgnoreCase));

                        if (anSelTable == null)
                            continue;

                        // Keyed by period. A period listed twice would make Add throw.
                        lock (oLockMe)
                            andtTableMetaInfo.Add(sPeriod, anSelTable);
                    }
                });

            TimeSpan ts = DateTime.UtcNow.Subtract(dtSt);
            FileHelper.WriteToLogHelper($"Time taken to read metainfo for {sSelTableName} : {ts.TotalSeconds} seconds.", LogSubjects.General, LogHelperType.Info);

            // use time period filter
            Dictionary<string, ApptioElement> andtUpdatedTimePeriodWithSortOrder = GetSortedContent(andtTableMetaInfo, lstTimePeriods);

            List<ApptioElementProcessingParams> lstUpdatedTimePeriods = new List<ApptioElementProcessingParams>();
            string sToTime = string.Empty;

            // When no period yielded meta info, an empty list is returned and the caller skips the
            // entry.
            if (andtUpdatedTimePeriodWithSortOrder == null || andtUpdatedTimePeriodWithSortOrder.Count <= 0)
                return lstUpdatedTimePeriods;

            bool bFetchOnlyDataChange = anExecInfo.anApptioTable.FetchOnlyOnDataChange;

            foreach (KeyValuePair<string, ApptioElement> entry in andtUpdatedTimePeriodWithSortOrder)
            {
                if (anExecInfo.anApptioTable.FetchOnlyForUpdatedTimePeriod && entry.Value.UpdatedInCurrentMonth)
                {
                    ApptioElementProcessingParams anUpdatePeriod = new ApptioElementProcessingParams
                    {
                        SReadPeriod = entry.Key,
                        SReadPeriod_To = sToTime,
                    };

                    if (ValidateLastUpdate(entry.Value.LastUpdated, dtSchemeLastUpdate, bFetchOnlyDataChange))
                    {
                        if (lstUpdatedTimePeriods.Count > 0)
                        {
                            // The previous window is closed at the last non-updated period seen
                            // before this one.
                            lstUpdatedTimePeriods.Last().SReadPeriod_To = sToTime;
                        }

                        lstUpdatedTimePeriods.Add(anUpdatePeriod);
                    }
                }
                else if (!anExecInfo.anApptioTable.FetchOnlyForUpdatedTimePeriod)
                {
                    ApptioElementProcessingParams anUpdatePeriod = new ApptioElementProcessingParams
                    {
                        SReadPeriod = entry.Key,
                        SReadPeriod_To = entry.Key,
                    };

                    if (ValidateLastUpdate(entry.Value.LastUpdated, dtSchemeLastUpdate, bFetchOnlyDataChange))
                    {
                        lstUpdatedTimePeriods.Add(anUpdatePeriod);
                    }
                }
                else
                {
                    // Remembers a non-updated period as the possible end of the current window.
                    sToTime = entry.Key;
                }
            }

            if (lstUpdatedTimePeriods.Count <= 0)
            {
                // If nothing qualified, one window covering the first through last period is used.
                // This happens unless data-change filtering is on and a real last update time
                // exists, in which case the empty list is returned.
                if (!anExecInfo.anApptioTable.FetchOnlyOnDataChange || dtSchemeLastUpdate == DateTime.MinValue)
                {
                    ApptioElementProcessingParams anUpdatePeriod = new ApptioElementProcessingParams
                    {
                        SReadPeriod = andtUpdatedTimePeriodWithSortOrder.First().Key,
                        SReadPeriod_To = andtUpdatedTimePeriodWithSortOrder.Last().Key,
                    };
                    lstUpdatedTimePeriods.Add(anUpdatePeriod);
                }
            }

            if (lstUpdatedTimePeriods.Count > 0)
            {
                // The final window always extends to the last period with meta info.
                lstUpdatedTimePeriods.Last().SReadPeriod_To = andtUpdatedTimePeriodWithSortOrder.Last().Key;
            }

            return lstUpdatedTimePeriods;
        }

        /// <summary>
        /// Narrows the list to the current month's period, but only for the current-bucket fetch
        /// type. The key is built from the local clock as the culture's short month name followed
        /// by ":FY" and the calendar year, and matched ignoring case. If there is no match, it
        /// falls back to the first period. An empty list gives null.
        /// </summary>
        private List<string> GetUpdatedTimePeriod(List<string> lstTimePeriods, AdifExecutionInfo anExecInfo)
        {
            if (anExecInfo.anApptioTable.FetchType != ApptioElementDataFetchType.FetchCurrentBucket)
            {
                return lstTimePeriods;
            }

            string sCurrentTimePeriod = $"{DateTime.Now:MMM}{":FY"}{DateTime.Now.Year}";

            string sFilteredTimePeriod = lstTimePeriods.Find((item) => string.Equals(sCurrentTimePeriod, item, StringComparison.OrdinalIgnoreCase));

            if (string.IsNullOrWhiteSpace(sFilteredTimePeriod))
            {
                FileHelper.WriteToLogHelper("Failed to get date " + sCurrentTimePeriod + "  from available time periods", LogSubjects.General, LogHelperType.Warning);

                if (lstTimePeriods.Count != 0)
                {
                    sFilteredTimePeriod = lstTimePeriods[0];
                }
            }

            if (string.IsNullOrWhiteSpace(sFilteredTimePeriod))
                return null;

            return new List<string> { sFilteredTimePeriod };
        }

        /// <summary>
        /// Keeps only the periods that have meta info and adds them in lstTimePeriods order. The
        /// caller takes First() and Last() of the result as the earliest and latest periods.
        /// </summary>
        private Dictionary<string, ApptioElement> GetSortedContent(Dictionary<string, ApptioElement> andtTableMetaInfo, List<string> lstTimePeriods)
        {
            Dictionary<string, ApptioElement> dtOutput = new Dictionary<string, ApptioElement>();

            lstTimePeriods.ForEach((item) =>
            {
                if (!andtTableMetaInfo.ContainsKey(item))
                    return;
                else
                    dtOutput.Add(item, andtTableMetaInfo[item]);
            });

            return dtOutput;
        }

        /// <summary>
        /// Decides whether a period passes the data-change filter. With the filter off, every
        /// period passes. A table date that fails to parse never passes. A scheme time of MinValue
        /// or MaxValue passes any parsable date. Otherwise the table must have changed after the
        /// scheme's last update; for example, a table date of 2 May against a scheme date of 1 May
        /// passes.
        /// </summary>
        private bool ValidateLastUpdate(string sApptioTableLastUpdate, DateTime dtSchemeLastUpdate, bool bFetchOnlyOnDataChange)
        {
            bool bRes = false;

            if (!bFetchOnlyOnDataChange)
            {
                return true;
            }

            if (!DateTime.TryParseExact(sApptioTableLastUpdate, ApptioConstants.arrDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dtTableLastModified))
            {
                FileHelper.WriteToLogHelper("Failed to convert date ApptioTableLastUpdate:" + sApptioTableLastUpdate, LogSubjects.General, LogHelperType.Warning);
                return bRes;
            }

            //// Read only data changed periods - This condition is true only for aftersave fetch
            if (dtSchemeLastUpdate.Equals(DateTime.MaxValue) || dtSchemeLastUpdate.Equals(DateTime.MinValue))
            {
                bRes = true;
            }

            if (dtTableLastModified > dtSchemeLastUpdate)
            {
                bRes = true;
            }

            return bRes;
        }

        /// <summary>
        /// Returns true when a table reports any versioned period for the default period and the
        /// full period list, which makes the caller skip the entry. Reports, and tables whose
        /// version query returns an error, return false, so their import continues.
        /// </summary>
        private bool VersionedTable(List<string> lstPeriodRange, string sDefaultPeriod, AdifExecutionInfo anExecInfo, ApptioTableConnector anApptioTableCon)
        {
            if (anExecInfo.anApptioTable.IsReport)
            {
                return false;
            }

            ApptioElementProcessingParams anTableParams = new ApptioElementProcessingParams
            {
                SelDbConRef = anExecInfo.anApptioTable.dbConRef,
                ElementName = anExecInfo.anApptioTable.Name,
                SReadPeriod = sDefaultPeriod,
                ReadSection = ApptioElementReadSet.VersionInfo,
                lstTimePeriods = lstPeriodRange,
            };

            ApptioTableVersionedDetails anTableVersionedDetails = anApptioTableCon.GetTableVersionDetail(anTableParams);

            if (!string.IsNullOrWhiteSpace(anTableVersionedDetails.ErrorResponse))
            {
                FileHelper.WriteToLogHelper($"{ApptioCommon.msgTableVersionInfoReadError.Tr()} - {anTableParams.ElementName} - {anTableVersionedDetails.ErrorResponse}", LogSubjects.General, LogHelperType.Error);
                return false;
            }

            if (anTableVersionedDetails.LstVersionedPeriod.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Merges the per-period files of a unique-bucket entry into one set of rows with no
        /// repeats. Files are read in dictionary order. The first file's rows are taken as they
        /// are, and each later row is added only if no accumulated row matches it. The result is
        /// saved in 5000-row files. Each later row is compared against every accumulated row, so
        /// the time taken grows with the product of the two counts.
        /// </summary>
        private void ProcessResForUnqiue(AdifExecutionInfo anExecInfo, Dictionary<string, int> andtJsonResponse, string aDir, string sFileName, string sTableName)
        {
            if (anExecInfo.anApptioTable.FetchType != ApptioElementDataFetchType.FetchUniqueDataBucket)
            {
                return;
            }

            DateTime dtSt = DateTime.UtcNow;
            List<string> lstCols = new List<string>();
            List<List<string>> anLstOfRecords = new List<List<string>>();

            for (int i = 0; i < andtJsonResponse.Count; i++)
            {
                DateTime dtInner = DateTime.UtcNow;
                // ElementAt walks the dictionary from the start for each index.
                string anJsonStr = FileHelper.GetFileContent(andtJsonResponse.ElementAt(i).Key);
                TimeSpan ts = DateTime.UtcNow.Subtract(dtInner);
                FileHelper.WriteToLogHelper($"Read file content in {ts.TotalSeconds} seconds.", LogSubjects.General, LogHelperType.Info);

                int iRowCount = andtJsonResponse.ElementAt(i).Value;

                // lstCols is replaced only when a file yields columns, so the last file with rows
                // decides the column list used for saving.
                List<List<string>> lstTempResults = ReadRecordsFromFile(anJsonStr, sTableName, iRowCount, ref lstCols);

                // Repeats inside the first file are kept, because its rows skip the duplicate
                // check.
                if (anLstOfRecords.Count <= 0)
                {
                    anLstOfRecords.AddRange(lstTempResults);
                    continue;
                }

                //// Duplication removal
                dtInner = DateTime.UtcNow;

                lstTempResults.ForEach((item) =>
                {
                    if (item == null)
                        return;

                    bool IsMatched = CheckForDuplicateRow(anLstOfRecords, item);

                    if (!IsMatched)
                        anLstOfRecords.Add(item);
                });

                ts = DateTime.UtcNow.Subtract(dtInner);
                FileHelper.WriteToLogHelper($"Duplicate check done in {ts.TotalSeconds} seconds - current count {anLstOfRecords.Count} - {i}", LogSubjects.General, LogHelperType.Info);
            }

            TimeSpan tss = DateTime.UtcNow.Subtract(dtSt);
            FileHelper.WriteToLogHelper($"Total records after complete filter {anLstOfRecords.Count} processed in {tss.TotalSeconds} seconds.", LogSubjects.General, LogHelperType.Info);
            SaveContentToFile(aDir, sFileName, sTableName, anLstOfRecords, lstCols);
            tss = DateTime.UtcNow.Subtract(dtSt);
            FileHelper.WriteToLogHelper($"Total records after filter {anLstOfRecords.Count} processed in {tss.TotalSeconds} seconds", LogSubjects.General, LogHelperType.Info);
        }

        /// <summary>
        /// Parses a saved file and reads rows 0..iRowCount-1 of the named table in blocks of 10000
        /// in parallel. Each row becomes a list of its property values as strings, with the two
        /// date-range properties left out. Column names are collected under the lock in the order
        /// first seen. Rows are added in thread completion order.
        /// </summary>
        private List<List<string>> ReadRecordsFromFile(string sJsonString, string sTableName, int iRowCount, ref List<string> lstCols)
        {
            DateTime dtSt = DateTime.UtcNow;
            JToken json = JToken.Parse(sJsonString);
            List<List<string>> anLstDuplicatedTmp = new List<List<string>>();

            int iRowToRead = iRowCount;

            FileHelper.WriteToLogHelper($"Total records {iRowToRead} to read. - {DateTime.Now.ToString(CultureInfo.InvariantCulture)}", LogSubjects.General, LogHelperType.Info);
            OrderablePartitioner<Tuple<int, int>> rangePartitioner = Partitioner.Create(0, iRowToRead, 10000);

            List<string> lstColumns = new List<string>();
            object oLockMe = new object();

            Parallel.ForEach(
                    rangePartitioner,
                    new ParallelOptions { MaxDegreeOfParallelism = _iThreadCount },
                    (aRange, loopState) =>
                    {
                        for (int i = aRange.Item1; i < aRange.Item2; i++)
                        {
                            // Follows the layout written by CreateAdifFile: a Data object holding
                            // arrays keyed by table name. An index beyond the array yields no
                            // token.
                            string sTokenPath = string.Format("Data['{0}'][{1}]", sTableName, i);
                            List<JToken> anReceived = json.SelectTokens(sTokenPath).ToList();

                            anReceived.ForEach((anJTok) =>
                            {
                                JObject rss = (JObject)anJTok;

                                List<string> lsIpStr = new List<string>();

                                foreach (JProperty prop in rss.Properties())
                                {
                                    if (string.Equals(prop.Name, "xDataDate_From", StringComparison.OrdinalIgnoreCase) || string.Equals(prop.Name, "xDataDate_To", StringComparison.OrdinalIgnoreCase))
                                        continue;

                                    lsIpStr.Add((string)prop.Value);

                                    lock (oLockMe)
                                    {
                                        if (!lstColumns.Contains(prop.Name))
                                        {
                                            lstColumns.Add(prop.Name);
                                        }
                                    }
                                }

                                // A row made only of the date-range properties produces no list
                                // and is dropped.
                                if (lsIpStr.Count > 0)
                                {
                                    lock (oLockMe)
                                        anLstDuplicatedTmp.Add(lsIpStr);
                                }
                            });
                        }
                    });

            if (lstColumns.Count > 0)
                lstCols = lstColumns;

            TimeSpan ts = DateTime.UtcNow.Subtract(dtSt);
            FileHelper.WriteToLogHelper($"Total records {anLstDuplicatedTmp.Count()} read in {ts.TotalSeconds} seconds. - {DateTime.Now.ToString(CultureInfo.InvariantCulture)}", LogSubjects.General, LogHelperType.Info);
            return anLstDuplicatedTmp;
        }

        /// <summary>
        /// Reports whether any stored row equals lsIpStr position by position, ignoring case. For
        /// each stored row, isAllMatched turns true at the first differing position, and the row
        /// counts as a duplicate only if it stays false. For example, a stored row of "a" and "X"
        /// matches input "A" and "x". Blocks that start after a match is found stop the loop.
        /// </summary>
        private bool CheckForDuplicateRow(List<List<string>> lstSrcString, List<string> lsIpStr)
        {
            bool bRes = false;
            int iRowCount = lstSrcString.Count;
            if (iRowCount <= 0)
                return bRes;

            OrderablePartitioner<Tuple<int, int>> rangePartitioner = Partitioner.Create(0, iRowCount, _iPageSizeDuplicationCheck);

            Parallel.ForEach(
                    rangePartitioner,
                    new ParallelOptions { MaxDegreeOfParallelism = _iThreadCount },
                    (aRange, loopState) =>
                    {
                        if (bRes == true)
                        {
                            loopState.Stop();
                            return;
                        }

                        for (int i = aRange.Item1; i < aRange.Item2; i++)
                        {
                            List<string> lsInnerList = lstSrcString[i];
                            if (lsInnerList == null)
                                continue;

                            bool isAllMatched = false;
                            // Only the input's positions are compared, so a stored row needs at
                            // least as many values as the input.
                            for (int j = 0; j < lsIpStr.Count; j++)
                            {
                                if (isAllMatched)
                                    break;

                                if (!string.Equals(lsInnerList[j], lsIpStr[j], StringComparison.OrdinalIgnoreCase))
                                {
                                    isAllMatched = true;
                                }
                            }

                            if (!isAllMatched)
                            {
                                bRes = true;
                                break;
                            }
                        }
                    });

            return bRes;
        }

        /// <summary>
        /// Builds a table of string columns from lstCols and writes the rows in 5000-row chunks in
        /// parallel. Each chunk goes to its own file, whose counter is the chunk's start offset.
        /// For example, 12000 rows give counters 0, 5000 and 10000. No suffix is added, so these
        /// names differ from the per-period files, which carry a period suffix. An empty row list
        /// writes nothing.
        /// </summary>
        private void SaveContentToFile(string aDir, string sFileName, string sTableName, List<List<string>> anOpTableData, List<string> lstCols)
        {
            DataTable anDataTbl = new DataTable();

            lstCols.ForEach((iCol) => { anDataTbl.Columns.Add(iCol); });

            int iRowCount = anOpTableData.Count;
            if (iRowCount <= 0)
                return;

            OrderablePartitioner<Tuple<int, int>> rangePartitioner = Partitioner.Create(0, iRowCount, 5000);

            Parallel.ForEach(
                rangePartitioner,
                new ParallelOptions { MaxDegreeOfParallelism = _iThreadCount },
                (aRange, loopState) =>
                {
                    DataSet anOutputFileDs = new DataSet();

                    DataTable anDataTb = anDataTbl.Clone();
                    anDataTb.TableName = sTableName;

                    for (int i = aRange.Item1; i < aRange.Item2; i++)
                    {
                        DataRow dtDataRow = anDataTb.NewRow();
                        List<string> lstRow = anOpTableData[i];
                        for (int j = 0; j < anDataTb.Columns.Count; j++)
                        {
                            // Each stored row needs at least one value per column.
                            dtDataRow[j] = lstRow[j];
                        }

                        anDataTb.Rows.Add(dtDataRow);
                    }

                    anOutputFileDs.Tables.Add(anDataTb);
                    CreateAdifFile(aDir, sFileName, string.Empty, aRange.Item1, anOutputFileDs);
                });
        }

        /// <summary>
        /// Compares the project's defining calendar month, parsed as an integer, with the start
        /// month of the fiscal-year definition. For example, "4" against month 4 gives true.
        /// Unreadable settings or a non-numeric month return false, which only leads to a warning.
        /// </summary>
        private bool ValidateFiscalMonth(MonetaryManagerDef anMonMgrDef, AlfaReference anDBConRef, ApptioTableConnector anApptioTableCon)
        {
            ApptioProjectSettings anProjSettings = anApptioTableCon.GetProjectSettings(anDBConRef, out string sErrMsg);
            if (anProjSettings == null)
            {
                FileHelper.WriteToLogHelper("Cannot read project settings time period. " + sErrMsg, LogSubjects.General, LogHelperType.Warning);
                return false;
            }
            if (!int.TryParse(anProjSettings.DefiningCalendarMonth, out int iMonth))
            {
                return false;
            }

            if (anMonMgrDef.FiscalYearDef.Month != iMonth)
            {
                return false;
            }

            return true;
        }
    }
}
