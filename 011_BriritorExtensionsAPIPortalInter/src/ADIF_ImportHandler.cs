namespace Briritor.Extensions.APIPortalInterface
{
    using AlfaCore;

    /// <summary>
    /// Handler class for ADIF import
    /// </summary>
    [AlfaClass("ADIF_ImportHandler")]
    public class ADIF_ImportHandler : AlfaExecutable
    {
         /// <summary>
        /// Method to update all the APIs from the service registry.
        /// </summary>
        /// <param name="anImport"></param>
        /// <param name="anEntry"></param>
        [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
        public void UpdateAllAPIs(ADIF_Import anImport, ADIF_ImportEntry anEntry)
        {
            // The manager writes its log through the import's log writer, so messages appear in
            // the ADIF import log.
            var manager = new APIPortalExtensionManager { extLogWriter = anImport.LogWriter };
            manager.SetContext(anImport.Cntx);
            // This refreshes the details of every registered API from the service registry; the
            // entry's settings are not read.
            manager.UpdateAllServiceDetailsFromSR(null);
        }
    }
}
