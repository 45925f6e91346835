/*
 * Builds the semantic search index for ad hoc reports as an ADIF import step, but only when the
 * chat bot configuration read from the model source is active. Errors are logged with their stack
 * trace and rethrown as AlfaDataGetterException, so the import sees the failure.
 */
using System;
using QuanoLix;
using AlfaCore;
using static Briritor.Extensions.Core.ChatBot.Common.Constants;
using Briritor.Extensions.Core.ChatBot.Configuration;
using Briritor.Extensions.Core.ChatBot.FacetSearch.AdHocReport;
using Briritor.Extensions.Core.ChatBot.FacetSearch.SemanticSearch;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ChatBot.SemanticSearch.ADIF
{
    [AlfaClass("ADIF_ImportHandler")]
    public class CreateSemanticSearchIndex : AlfaExecutable
    {
        private ADIF_LogWriter _logWriter;

        [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
        public void Execute(ADIF_Import anImport, ADIF_ImportEntry anEntry)
        {
            _logWriter = ((ADIF_Process)anImport).LogWriter;
            try
            {
                var config = new AlfaChatBotConfig(Cntx.ModelSource);
                if (config.IsActive)
                {
                    // The instance is discarded, so only the constructor's own work is wanted
                    // here, before AdHocReportManager builds the index.
                    _ = new SemanticSearchManager(Cntx);
                    var adHocReportManager = new AdHocReportManager(Cntx);
                    adHocReportManager.CreateIndex();
                }
            }
            catch (Exception ex)
            {
                var finalMsg = string.Format(ExtensionsTr.Tr(Messages.Error.CreateSemanticSearchIndexError), ex.GetCombinedMessageFromExceptions());
                FileHelper.WriteToLogHelper($"{finalMsg} - {ex.StackTrace}", LogSubjects.ADIF, LogHelperType.Error);
                throw new AlfaDataGetterException(finalMsg);
            }
        }
    }
}
