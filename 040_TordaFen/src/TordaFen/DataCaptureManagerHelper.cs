using QuanoLix;

namespace TordaFen
{
	public static class DataCaptureManagerHelper
	{
		/// <summary>
		/// Rereads the extension XML on every call before creating the handler.
		/// </summary>
		public static IDataCaptureManager CreateDataCaptureManager(TorlafenModelSource ms)
		{
			TorlafenExtensionManager aem = new TorlafenExtensionManager(ms);
			aem.ReadXml();
			return aem.CreateCodeHandler<IDataCaptureManager>(TorlafenExtensions.CORE, "SolutionManagerHandler", "DataCaptureManager");
		}
	}
}
