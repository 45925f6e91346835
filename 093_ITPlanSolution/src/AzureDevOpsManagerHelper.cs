/*
 * Builds an IAzureDevOpsManager for a model source by reading the extension XML, then asking the
 * extension manager for the ADO code handler.
 */
using AlfaCore;

namespace ITPlanSolution
{
	public static class AzureDevOpsManagerHelper
	{
        public static IAzureDevOpsManager CreateAzureDevOpsManager(AlfaModelSource ms)
        {
            AlfaExtensionManager iMgr = new AlfaExtensionManager(ms);
            iMgr.ReadXml();
            return iMgr.CreateCodeHandler<IAzureDevOpsManager>(AlfaExtensions.ADO, "SolutionManagerHandler", "AzureDevOpsManager");
        }
    }
}
