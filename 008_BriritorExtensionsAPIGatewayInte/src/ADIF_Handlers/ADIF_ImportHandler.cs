/*
 * For each processed ADIF entry, builds an APIGatewayExtensionManager that logs through the
 * import's log writer, then calls UpdateAllServiceDetailsFromSR with a null argument.
 */
using Briritor.Extensions.APIGatewayInterface;
using AlfaCore;

namespace Briritor.Extensions.APIGatewayInterface.ADIF_Handlers
{
    [AlfaClass("ADIF_ImportHandler")]
    public class ADIF_ImportHandler: AlfaExecutable
    {
        [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
        public void UpdateAllAPIs(ADIF_Import anImport, ADIF_ImportEntry anEntry)
        {
            APIGatewayExtensionManager manager = new APIGatewayExtensionManager()
            {
                extLogWriter = anImport.LogWriter
            };
            // The import's context is set before the update call runs.
            manager.SetContext(anImport.Cntx);
            manager.UpdateAllServiceDetailsFromSR(null);
        }
    }
}
