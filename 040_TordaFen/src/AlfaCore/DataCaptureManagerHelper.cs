/*
 * Builds the data capture manager from the model source's extension configuration, using the CORE
 * handler registered as DataCaptureManager.
 */
using QuanoLix;

namespace AlfaCore
{
	public static class DataCaptureManagerHelper
	{
		public static IDataCaptureManager CreateDataCaptureManager(AlfaModelSource ms)
		{
			AlfaExtensionManager aem = new AlfaExtensionManager(ms);
			aem.ReadXml();
			return aem.CreateCodeHandler<IDataCaptureManager>(AlfaExtensions.CORE, "SolutionManagerHandler", "DataCaptureManager");
		}
	}
}
