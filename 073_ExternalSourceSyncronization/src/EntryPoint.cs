using AlfaInterfaceCommon;
using ExternalSourceSyncronization;

namespace ExternalSourceSyncronization
{
    class EntryPoint: AlfaInterface
    {
        /// <summary>
        /// The process exit code is the value returned by the console job.
        /// </summary>
        static int Main(string[] args)
        {
            ExternalSourceSyncronizationConsole ctrl = new ExternalSourceSyncronizationConsole();
            return ctrl.ExecuteMain(args);
        }
    }
}
