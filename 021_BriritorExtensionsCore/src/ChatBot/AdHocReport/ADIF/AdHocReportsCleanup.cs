/*
 * Deletes ad hoc reports that no one has opened, as an ADIF import step. Execute runs the delete
 * only when presentation usage tracking is switched on, since without tracking every ad hoc report
 * would look unviewed. Any failure is logged and rethrown as AlfaDataGetterException.
 */
using QuanoLix;
using AlfaCore;
using static Briritor.Extensions.Core.ChatBot.Common.Constants;
using Briritor.Extensions.Helpers;
using System;

namespace Briritor.Extensions.Core.ChatBot.AdHocReport.ADIF
{
    [AlfaClass("ADIF_ImportHandler")]
    public class AdHocReportsCleanup : AlfaExecutable
    {
        private ADIF_LogWriter _logWriter;

        [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
        public void Execute(ADIF_Import anImport, ADIF_ImportEntry anEntry)
        {
            _logWriter = ((ADIF_Process)anImport).LogWriter;
            try
            {
                if (Cntx.ModelSource.Alias.TrackPresentationUsage != PresentationUsageManager.StorageTypes.None)
                {
                    DeleteUnViewedReports();
                }
            }
            catch (Exception ex)
            {
                // The message combines the translated error text with the messages of the
                // exception chain; the stack trace goes only to the log file.
                var finalMsg = string.Format(ExtensionsTr.Tr(Messages.Error.AdHocReportsCleanupError), ex.GetCombinedMessageFromExceptions());
                FileHelper.WriteToLogHelper($"{finalMsg} - {ex.StackTrace}", LogSubjects.ADIF, LogHelperType.Error);
                throw new AlfaDataGetterException(finalMsg);
            }
        }

        private void DeleteUnViewedReports()
        {
            // Removes every ALFA_REPORT row whose REFSTR matches an ad hoc report (ADHOC = 1) that
            // has no 'Report' usage-tracking row under its name, all in one native SQL statement.
            string deleteQuery = "DELETE REP ";
            deleteQuery += "FROM ALFA_REPORT REP ";
            deleteQuery += "JOIN ALFA_REPORT R ON R.REFSTR = REP.REFSTR ";
            deleteQuery += "WHERE R.ADHOC = 1 ";
            deleteQuery += "AND NOT EXISTS ";
            deleteQuery += "( ";
            deleteQuery += "SELECT 1 FROM ";
            deleteQuery += "ALFA_PRES_USAGE_TRACKING PUT ";
            deleteQuery += "WHERE PUT.PRESENTATION_TYPE='Report' ";
            deleteQuery += "AND\tPUT.PRESENTATION_NAME = R.NAME ";
            deleteQuery += ") ";

            this.Cntx.ModelSource.ExecuteNativeSqlDirect(deleteQuery);
        }
    }
}
