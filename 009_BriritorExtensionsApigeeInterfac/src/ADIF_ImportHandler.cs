using AlfaCore;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// Runs on each import entry's OnProcess hook; every entry triggers a full refresh of all
    /// service details.
    /// </summary>
    [AlfaClass("ADIF_ImportHandler")]
    public class ADIF_ImportHandler : AlfaExecutable
    {
        /// <summary>
        /// Overwrite all the Business Services data to keep up to date with Apigee
        /// </summary>
        [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
        public void UpdateAllAPIs(ADIF_Import anImport, ADIF_ImportEntry anEntry)
        {
            ApigeeExtensionManager extensionManager = new ApigeeExtensionManager();
            // Logger and context are assigned before the update call so the refresh writes to this
            // import's log and runs in this import's context.
            extensionManager.extLogWriter = anImport.LogWriter;
            extensionManager.SetContext(anImport.Cntx);
            extensionManager.UpdateAllServiceDetailsFromSR(null);
        }
    }
}
