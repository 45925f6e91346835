/*
 * Holds the state of one Azure DevOps integration run: the loaded configuration, the platform
 * context, the active database connection and the list it came from, the execution info, and the
 * import and export settings. RefreshOAuthTokens hands the active connection to the token update.
 * ReSet prepares the object for the next export by restoring SplitData and clearing the export
 * name and import entries.
 */
using System.Collections.Generic;

using AlfaCore;
using QuanoLix;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.APIIntegration;

namespace Briritor.Extensions.AzureDevOpsInterface
{
    public class ADOCntx
    {

        public AzureDevOpsConfig ADOConfig { get; set; }
        public IAlfaContext aCntx { get; set; }
        public ADODBConnection ActiveDBConn { get; set; }

 
        public System.Collections.Generic.List<ADODBConnection> DBConnections { get; set; }
        public MMUseCaseManager.UseCases ReportCategory { get; set; }
        public ADOExecutionInfo ExecInfo { get; set; }


        public void RefreshOAuthTokens()
        {
            // Without an active connection there is nothing to refresh, so the call does nothing.
            if (ActiveDBConn == null)
            {
                return;
            }

            Utility.UpdateToken(aCntx, ActiveDBConn);
        }


        public bool ProcessImport { get; set; }

        /// <summary>
        ///     File which is imported
        /// </summary>
        public string ImportFileName { get; set; }

        /// <summary>
        ///     Exporting resource name, which is currently in use to export data to XML. 
        /// </summary>
        public string ExportResourceName { get; set; }
        public string ImportResourceName { get; set; }


        /// <summary>
        ///     Entry information saved in ZIP
        /// </summary>
        public List<string> ImportEntries { get; set; }

        /// <summary>
        /// ProcessImport, ImportFileName and ImportResourceName keep their values. If ImportEntries
        /// was never set, it stays null.
        /// </summary>
        public void ReSet()
        {

            SplitData = true;
            ExportResourceName = string.Empty;
            
            ImportEntries?.Clear();
        }

        /// <summary>
        /// Starts as true, and ReSet sets it back to true.
        /// </summary>
        public bool SplitData { get; set; } = true;
    }
}
