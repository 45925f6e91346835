/*
 * Runs a JIRA export for one export entry when the host calls OnProcess. The entry's JSON
 * execution instructions are parsed, and an ExportManager is set up to log to the export's writer
 * and to commit according to the scheme's CommitAfterRun. Object references from the export's
 * internal arguments then go with the instructions into ExportData, and the total elapsed time is
 * logged. Any failure is logged with its stack trace and rethrown as AlfaDataGetterException with
 * a translated message.
 */
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Managers;
using Briritor.Extensions.JIRAIntegration.UIHandlers;
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Briritor.Extensions.JIRAIntegration
{
    [AlfaClass("ADIF_ExportHandler")]
    public class ADIFExportHandler : AlfaExecutable
    {
        [AlfaMethod("ADIF_ExportHandler", "OnProcess")]
        public void ExportToJira(ADIF_Export export, ADIF_ExportEntry entry)
        {
            try
            {
                FileHelper.WriteLogs("Export to jira start", export.LogWriter, AlfaLogEntryType.INFO);
                Stopwatch totalTimer = new Stopwatch();
                totalTimer.Start();
                ExportEntryExecutionInstructions entryExecInstructions = GetExecInstructions(entry.ExecutionInstructions);
                ExportManager exportMgr = new(Cntx);
                exportMgr.LogWriter = export.LogWriter;
                exportMgr.CommittAfterRun = entry.Scheme.CommitAfterRun;
                List<string> internalObjectRefs = JIRAContext.GetObjectsRefsFromInternalArgs(export.Arguments.InternalArgs);
                exportMgr.ExportData(entryExecInstructions, internalObjectRefs);
                totalTimer.Stop();

                FileHelper.WriteLogs("Total time taken : " + totalTimer.Elapsed.ToString(), export.LogWriter, AlfaLogEntryType.INFO);
            }
            catch (Exception ex)
            {
                // Every exception, including one from deserializing the instructions, is turned
                // into this single exception type for the host. The stack trace is written only to
                // the helper log.
                string errorMessage = string.Format(ExtensionsTr.Tr(Constants.Messages.Error.ExportError), ex.GetCombinedMessageFromExceptions());
                FileHelper.WriteToLogHelper(errorMessage + " - " + ex.StackTrace, LogSubjects.ADIF, LogHelperType.Warning);
                throw new AlfaDataGetterException(errorMessage);
            }
        }

        private ExportEntryExecutionInstructions GetExecInstructions(string executionInstructions)
        {
            return JsonUtils.DeserializeObject<ExportEntryExecutionInstructions>(executionInstructions, false);
        }
    }
}
