/*
 * Recomputes a popularity count for each public, active, visible report from presentation usage
 * tracking and stores it in the report's POPULARITY attribute, as an ADIF import step. Execute
 * hands the model source to UpdatePopularityInfo. That method first reads a REFSTR-to-visit-count
 * map through GetPopularityInfo and then writes all the counts inside one transaction. Any
 * exception from either stage reaches Execute, is logged with its stack trace and is rethrown as
 * AlfaDataGetterException.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using static Briritor.Extensions.Core.ChatBot.Common.Constants;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ChatBot.SemanticSearch.ADIF
{
    [AlfaClass("ADIF_ImportHandler")]
    public class UpdateReportsPopularity : AlfaExecutable
    {
        private ADIF_LogWriter _logWriter;

        [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
        public void Execute(ADIF_Import anImport, ADIF_ImportEntry anEntry)
        {
            _logWriter = ((ADIF_Process)anImport).LogWriter;
            try
            {
                UpdatePopularityInfo(Cntx.ModelSource);
            }
            catch (Exception ex)
            {
                var finalMsg = string.Format(ExtensionsTr.Tr(Messages.Error.CreateSemanticSearchIndexError), ex.GetCombinedMessageFromExceptions());
                FileHelper.WriteToLogHelper($"{finalMsg} - {ex.StackTrace}", LogSubjects.ADIF, LogHelperType.Error);
                throw new AlfaDataGetterException(finalMsg);
            }
        }

        private void UpdatePopularityInfo(AlfaModelSource ms)
        {
            FileHelper.WriteLogs("Get popularity info.", _logWriter, AlfaLogEntryType.INFO, null);
            var data = GetPopularityInfo(ms);
            FileHelper.WriteLogs("Updating popularity info.", _logWriter, AlfaLogEntryType.INFO, null);

            // An exception while loading or updating an instance leaves the loop before
            // EndTransaction is reached and propagates to Execute.
            ms.Context.StartTransaction();
            foreach (var report in data)
            {
                // report.Key is the REFSTR read from column 0, turned back into an AlfaReference
                // so the report can be fetched for update.
                var inst = ms.GetInstanceForUpdate(new AlfaReference(report.Key));
                inst.PutValue("POPULARITY", report.Value);
            }
            ms.Context.EndTransaction(true);

            FileHelper.WriteLogs("Popularity info updated successfully.", _logWriter, AlfaLogEntryType.INFO, null);
        }

        private Dictionary<string, int> GetPopularityInfo(AlfaModelSource ms)
        {
            // Selects six columns per report: REFSTR, the caption (falling back to NAME), the
            // description, the visit count, the base object of the latest use in the past 60 days,
            // and the time of the latest such use. Only REFSTR and the visit count are read below.
            string queryString = @"SELECT rep.REFSTR AS 'REFSTR', ";
            queryString += @"ISNULL(rep.CAPTION, rep.NAME) AS 'Caption', ";
            queryString += @"rep.DESCRIPTION as 'Description', ";
            queryString += @"(";
            // A visit is a 'Report' tracking row for the report's name that was not reached from
            // an 'ObjectCockpit' tracking row. Example: 5 'Report' rows, 2 of them with a
            // NAVIGATION_SOURCE_TRACKID pointing to an ObjectCockpit row, give a VisitCount of 3.
            queryString += @"SELECT COUNT(aputt.TRACK_ID) ";
            queryString += @"FROM ALFA_PRES_USAGE_TRACKING aputt ";
            queryString += @"WHERE rep.NAME = aputt.PRESENTATION_NAME ";
            queryString += @"AND aputt.PRESENTATION_TYPE = 'Report' ";
            queryString += @"AND NOT EXISTS ";
            queryString += @"(";
            queryString += @"SELECT * FROM ALFA_PRES_USAGE_TRACKING aputp ";
            queryString += @"WHERE aputp.TRACK_ID = aputt.NAVIGATION_SOURCE_TRACKID ";
            queryString += @"AND aputp.PRESENTATION_TYPE = 'ObjectCockpit' ";
            queryString += @") ";
            queryString += @") AS 'VisitCount', ";
            queryString += @"( ";
            queryString += @"SELECT TOP(1) aputb.BASEOBJECT_ID ";
            queryString += @"FROM ALFA_PRES_USAGE_TRACKING aputb ";
            queryString += @"WHERE aputb.PRESENTATION_TYPE = 'Report' ";
            // In SQL Server, GETDATE() - 60 subtracts 60 days, limiting this column and
            // YourLastUse to the past 60 days.
            queryString += @"AND aputb.START_TIME > GETDATE() - 60 ";
            queryString += @"AND aputb.PRESENTATION_NAME = rep.NAME ";
            queryString += @"ORDER BY aputb.START_TIME DESC ";
            queryString += @") AS 'BASEObject',  ";
            queryString += @"( ";
            queryString += @"SELECT MAX(aputt.START_TIME) ";
            queryString += @"FROM ALFA_PRES_USAGE_TRACKING aputt ";
            queryString += @"WHERE rep.NAME = aputt.PRESENTATION_NAME ";
            queryString += @"AND aputt.PRESENTATION_TYPE = 'Report' ";
            queryString += @"AND aputt.START_TIME > GETDATE() - 60 ";
            queryString += @"AND NOT EXISTS ";
            queryString += @"(";
            queryString += @"SELECT * FROM ALFA_PRES_USAGE_TRACKING aputp ";
            queryString += @"WHERE aputp.TRACK_ID = aputt.NAVIGATION_SOURCE_TRACKID ";
            queryString += @"AND aputp.PRESENTATION_TYPE = 'ObjectCockpit' ";
            queryString += @") ";
            queryString += @") AS 'YourLastUse' ";
            queryString += @"FROM ALFA_REPORT rep ";

            // Keeps only reports with at least one visit as counted above, so every returned count
            // is 1 or more. Reports with no visits are not in the map, and their POPULARITY is
            // left as it was.
            queryString += @"WHERE EXISTS ";
            queryString += @"(";
            queryString += @"SELECT * FROM ALFA_PRES_USAGE_TRACKING aput ";
            queryString += @"WHERE rep.NAME = aput.PRESENTATION_NAME ";
            queryString += @"AND aput.PRESENTATION_TYPE = 'Report' ";
            queryString += @"AND NOT EXISTS ";
            queryString += @"(";
            queryString += @"SELECT * FROM ALFA_PRES_USAGE_TRACKING aputp ";
            queryString += @"WHERE aputp.TRACK_ID = aput.NAVIGATION_SOURCE_TRACKID ";
            queryString += @"AND aputp.PRESENTATION_TYPE = 'ObjectCockpit' ";
            queryString += @") ";
            queryString += @") ";
            queryString += @"AND rep.VISIBILITY = 'Visible' ";
            queryString += @"AND rep.ACCESSIBILITY = 'Public' ";
            queryString += @"AND rep.ALFAUIBEHAVIOUR = 'Visible' ";
            queryString += @"AND rep.STATE = 'Active' ";

            var dataSet = ms.GetDataSetSql(queryString);

            var res = new Dictionary<string, int>();
            foreach (AlfaDataSetRow dataSetRow in dataSet.Rows)
            {
                // Column 0 is REFSTR and column 3 is VisitCount; Dictionary.Add throws if two rows
                // share a REFSTR.
                res.Add(dataSetRow[0].Datum.ToString(), int.Parse(dataSetRow[3].Datum.ToString()));
            }
            return res;
        }
    }
}
