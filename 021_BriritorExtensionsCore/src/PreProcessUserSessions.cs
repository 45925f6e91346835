/*
 * Turns tracked presentation usage into a session-by-presentation frequency table when an export
 * runs, and passes that table to clustering. OnProcessNavigationData reads the config, fetches
 * starting track IDs and splits them into index ranges that run in parallel. Each range opens its
 * own database access, loads the navigation rows, and converts them into per-session presentation
 * lists through GetPresentationUsage and GetMatchingDataSetRows. The merged lists are filtered by
 * the minimum step count and transposed into one row per session by
 * PrepareResultDataSetTransposed. OnCompleteNavigationData then clusters the result. The config
 * and processor fields are read by every parallel range, so they are assigned before the loop
 * starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core
{
    [AlfaClass("ADIF_ExportHandler")]
    public class PreProcessUserSessions : AlfaExecutable
    {
        /// <summary>
        /// Shared by all parallel ranges within one call and reassigned at the start of each call.
        /// </summary>
        private PresentationUsageProcessor _oPrsUsgProcessor;
        private PresentationUsageConfig _objDefaultConfig;

        [AlfaMethod("ADIF_ExportHandler", "OnProcess")]
        public void OnProcessNavigationData(ADIF_Export anExportSet, ADIF_ExportEntry anEntry)
        {
            // PagingRecordsCount, MaxThreadCount and MinStepsUnderSession, all used below, come
            // from this config.
            _objDefaultConfig = new PresentationUsageConfig(Cntx);
            _objDefaultConfig.ReadConfig();

            AlfaDataSet dsRes = Cntx.CreateDataSet();
            _oPrsUsgProcessor = new PresentationUsageProcessor(Cntx);
            // These are entry track IDs of sub-sessions that have at least the minimum number of
            // tracked rows.
            List<string> anSessionRefs = _oPrsUsgProcessor.GetTrackSessionIDs();

            FileHelper.WriteLogs($"Number of Sessions found for processing - {anSessionRefs.Count}.", Cntx.LogWriter, AlfaLogEntryType.INFO);

            // Written by several ranges at once, so every add goes through the lock below.
            List<PresentationUsageData> lstProcessedNavigationFlow = new List<PresentationUsageData>();

            DateTime dtTimeStart = DateTime.UtcNow;

            // With no sessions there is no range to split and nothing to cluster.
            if (anSessionRefs.Count == 0) { return; }

            //Split the execution in parallel by ranges
            System.Threading.Tasks.Parallel.ForEach(System.Collections.Concurrent.Partitioner.Create(0, anSessionRefs.Count, _objDefaultConfig.anRecommenEngineConfig.PagingRecordsCount),
                    new System.Threading.Tasks.ParallelOptions()
                    {
                        MaxDegreeOfParallelism = _objDefaultConfig.anRecommenEngineConfig.MaxThreadCount
                    },
                    (aRange, loopState) =>
                    {
                        // Declared outside the try, so the finally block can release the specific
                        // database access even when loading or parsing throws.
                        AlfaModelSource anMsSrc = null;
                        AlfaDataSet anDataSet = null;
                        try
                        {
                            // Each range is a half-open [Item1, Item2) pair of at most
                            // PagingRecordsCount indices. For example, 25 sessions with a page
                            // size of 10 give (0,10), (10,20) and (20,25), so the last range holds
                            // 5 sessions. Partitioner.Create throws if the page size is not
                            // positive.
                            int iBeginRow = aRange.Item1;
                            int iRowsToProcess = aRange.Item2 - iBeginRow;
                            List<string> lstOfSessions = anSessionRefs.GetRange(iBeginRow, iRowsToProcess);
                            // Each range gets its own model source for this database access; the
                            // finally block releases it together with the loaded dataset.
                            anMsSrc = Cntx.ModelSource.GetMSForSpecificDbAccess(AlfaDbRestrictedUserType.Undefined, null, null);
                            anDataSet = _oPrsUsgProcessor.GetNavFlow(lstOfSessions, anMsSrc);
                            List<PresentationUsageData> lstResults = GetPresentationUsage(anDataSet, lstOfSessions);
                            // List<T> is not thread-safe, so merging happens under a lock. The
                            // order of sessions across ranges follows completion order, not index
                            // order.
                            lock (lstProcessedNavigationFlow)
                            {
                                lstProcessedNavigationFlow.AddRange(lstResults);
                            }
                        }
                        finally
                        {
                            if (anMsSrc != null) { anMsSrc.ClearSpecificDBAccess(anDataSet); }
                        }
                    }
                );

            TimeSpan iTimeSpan = DateTime.UtcNow.Subtract(dtTimeStart);

            FileHelper.WriteLogs($"Time to preprocess sessions : {iTimeSpan.TotalSeconds} seconds.", Cntx.LogWriter, AlfaLogEntryType.INFO);

            dtTimeStart = DateTime.UtcNow;

            // Drops sessions whose flow is null or shorter than MinStepsUnderSession, and iCount
            // records how many were dropped. With a minimum of 3, a session whose non-blank names
            // are only A and B is removed, even though its raw track count passed the SQL filter.
            int iCount = lstProcessedNavigationFlow.RemoveAll(match =>
                match.lstVisitedPresentaion == null ||
                    match.lstVisitedPresentaion.Count < _objDefaultConfig.anRecommenEngineConfig.MinStepsUnderSession);

            FileHelper.WriteLogs($"Processed Navigation flow count {lstProcessedNavigationFlow.Count} & {iCount} removed."
                , Cntx.LogWriter, AlfaLogEntryType.INFO);

            // With no sessions left there is nothing to transpose or cluster, so no model is
            // built.
            if (lstProcessedNavigationFlow.Count <= 0) { return; }

            // A failure while building the table or clustering is logged with all inner messages.
            // It is then rethrown as AlfaDataGetterException, which stops the export.
            try
            {
                dsRes = PrepareResultDataSetTransposed(lstProcessedNavigationFlow);
                OnCompleteNavigationData(dsRes, anExportSet, lstProcessedNavigationFlow.Count, lstProcessedNavigationFlow);
            }
            catch (Exception ex)
            {
                var sMessage = ex.GetCombinedMessageFromAllExceptions();
                FileHelper.WriteLogs(sMessage, Cntx.LogWriter, AlfaLogEntryType.ERROR);
                throw new AlfaDataGetterException($"{ExtensionsTr.Translate("Execution stopped ", true)}{sMessage}");
            }

            iTimeSpan = DateTime.UtcNow.Subtract(dtTimeStart);

            FileHelper.WriteLogs($"Time to complete model creation sessions : {iTimeSpan.TotalSeconds} seconds.", Cntx.LogWriter, AlfaLogEntryType.INFO);
        }

        /// <summary>
        /// Returns one usage entry per session ID. Each entry holds the non-blank PRESENTATION_NAME
        /// values from rows whose NAVIGATION_SOURCE_TRACKID or TRACK_ID equals that ID, kept in
        /// dataset order, which is START_TIME ascending from GetNavFlow. The entry's sub-session ID
        /// is taken from the last matching row.
        /// </summary>
        private List<PresentationUsageData> GetPresentationUsage(AlfaDataSet anInputDataSet, List<string> lstOfSessions)
        {
            List<PresentationUsageData> lstPrstUsageData = new List<PresentationUsageData>();
            List<DataSetRowDetails> lstDsRowDetails = new List<DataSetRowDetails>();

            lstOfSessions.ForEach(item =>
            {
                // A fresh criteria list for each session keeps the two match conditions from
                // piling up across sessions.
                lstDsRowDetails = new List<DataSetRowDetails>();

                DataSetRowDetails objDsRow = new DataSetRowDetails()
                {
                    ColumnName = "NAVIGATION_SOURCE_TRACKID",
                    ColumnValue = item
                };
                lstDsRowDetails.Add(objDsRow);

                objDsRow = new DataSetRowDetails()
                {
                    ColumnName = "TRACK_ID",
                    ColumnValue = item
                };
                lstDsRowDetails.Add(objDsRow);

                AlfaDataSetRowArray anDsNavFlowRows = GetMatchingDataSetRows(anInputDataSet, lstDsRowDetails);

                List<string> lstNavFlows = new List<string>();
                // Stays empty when no row matches; the resulting flow is then empty and falls to
                // the minimum-step filter.
                string sSubSessionId = string.Empty;

                for (int i = 0; i < anDsNavFlowRows.Count; i++)
                {
                    int iColPos = anInputDataSet.GetColIndex("PRESENTATION_NAME");
                    string sPresName = anDsNavFlowRows[i].GetString(iColPos, true);


                    iColPos = anInputDataSet.GetColIndex("SUBSESSION_ID");
                    sSubSessionId = anDsNavFlowRows[i].GetString(iColPos, true);

                    if (!string.IsNullOrWhiteSpace(sPresName)) { lstNavFlows.Add(sPresName); }
                }

                PresentationUsageData objPrstUsageData = new PresentationUsageData()
                {
                    userSubSessionId = sSubSessionId,
                    trackId = item,
                    lstVisitedPresentaion = lstNavFlows
                };

                lstPrstUsageData.Add(objPrstUsageData);
            });

            return lstPrstUsageData;
        }

        /// <summary>
        /// A row is kept when any one column/value pair matches, compared case-insensitively, so
        /// the criteria act as OR. An empty criteria list matches nothing. Row order is preserved.
        /// Each call scans the range's whole dataset, once per session.
        /// </summary>
        private AlfaDataSetRowArray GetMatchingDataSetRows(AlfaDataSet anInputDataSet, List<DataSetRowDetails> lstSearchRowDetails)
        {
            AlfaDataSetRowArray anDsRowArray = new AlfaDataSetRowArray();

            for (int iRow = 0; iRow < anInputDataSet.Rows.Count; iRow++)
            {
                bool bAdd = false;
                lstSearchRowDetails.ForEach(item =>
                {
                    string sName = item.ColumnName;
                    string sValue = item.ColumnValue;

                    if (string.Equals(anInputDataSet.GetString(iRow, sName), sValue, StringComparison.OrdinalIgnoreCase))
                        bAdd = true;
                });

                if (bAdd)
                    anDsRowArray.Add(anInputDataSet[iRow]);
            }

            return anDsRowArray;
        }

        /// <summary>
        /// The clustering helper is rooted at the parent folder of the export temp dir, with a
        /// trailing backslash appended, while the temp dir itself is passed as the working path.
        /// </summary>
        private void OnCompleteNavigationData(AlfaDataSet dsRes, ADIF_Export anExportSet, int iUniqueSessions
            , List<PresentationUsageData> lstProcessedNavigationFlow)
        {
            string sSessionTempPath = anExportSet.TempDir;
            string sMainResultFolder = Path.GetDirectoryName(sSessionTempPath);
            ClusteringUserSessions oClusterUsrSess = new ClusteringUserSessions(Cntx, sMainResultFolder + @"\");
            oClusterUsrSess.ClusterSessions(dsRes, sSessionTempPath, iUniqueSessions, lstProcessedNavigationFlow);
        }

        /// <summary>
        /// Builds a SessionID string column plus one integer column per distinct presentation name,
        /// with columns added in first-seen order across all sessions. Each cell counts separate
        /// visits, where consecutive repeats count once. For example, A, B, A, A gives A=2 and B=1.
        /// Cells for presentations a session never visited are set to 0 afterwards.
        /// </summary>
        private AlfaDataSet PrepareResultDataSetTransposed(List<PresentationUsageData> lstProcessedNavigationFlow)
        {
            AlfaDataSet dsRes = Cntx.CreateDataSet();
            List<string> lstColNames = new List<string>();

            string sColName = "SessionID";
            dsRes.AddColumn(sColName, AlfaValueType.String);
            int iColSubSession = dsRes.GetColIndex(sColName);
            // Tracks the index of the row just added, so GetInt reads this session's own cell.
            int iRowCount = -1;

            lstProcessedNavigationFlow.ForEach(iProcNavFlow =>
            {
                iRowCount++;
                AlfaDataSetRow dsRow = dsRes.AddEmptyRow();
                // Same sub-session-track form as PresentationUsageData.SessionID, so rows can be
                // matched back to sessions.
                string sCurSession = iProcNavFlow.userSubSessionId + '-' + iProcNavFlow.trackId;
                dsRow.Values[iColSubSession].Set(sCurSession);

                string sPrevPresName = string.Empty;

                iProcNavFlow.lstVisitedPresentaion.ForEach(iPresName =>
                {
                    int iFrequency = 1;

                    if (!lstColNames.Contains(iPresName))
                    {
                        dsRes.AddColumn(iPresName, AlfaValueType.Integer);
                        lstColNames.Add(iPresName);
                    }
                    else
                    {
                        // The code treats Int32.MinValue as an unset cell: the column exists from
                        // an earlier session, but this session has not visited it yet.
                        iFrequency = dsRes.GetInt(iRowCount, iPresName);
                        if (iFrequency != Int32.MinValue)
                        {
                            if (!string.Equals(sPrevPresName, iPresName, StringComparison.OrdinalIgnoreCase))
                                iFrequency++;

                        }
                        else
                        {
                            iFrequency = 1;
                        }
                    }

                    int iColFrequency = dsRes.GetColIndex(iPresName);
                    dsRow.Values[iColFrequency].Set(iFrequency);
                    sPrevPresName = iPresName;
                });
            });

            //Assign default values
            for (int iRow = 0; iRow < dsRes.Rows.Count; iRow++)
            {
                // Starts at 1 to skip SessionID, the first column added.
                for (int iCol = 1; iCol < dsRes.Columns.Count; iCol++)
                {
                    if (dsRes.Rows[iRow].GetInt(iCol) == Int32.MinValue)
                        dsRes.Rows[iRow].Values[iCol].Set(0);
                }
            }

            return dsRes;
        }
    }
}
