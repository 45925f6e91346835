using QuanoLix;

namespace TordaFen
{
	public static class JobScheduleManager
	{
		/// <summary>
		/// Rereads the extension XML on every call before creating the handler.
		/// </summary>
		public static IJobScheduleManager CreateJobScheduleManager(TorlafenModelSource ms)
		{
			TorlafenExtensionManager aem = new TorlafenExtensionManager(ms);
			aem.ReadXml();
			return aem.CreateCodeHandler<IJobScheduleManager>(TorlafenExtensions.CORE, "SolutionManagerHandler", "JobScheduleManager");
		}
	}
}
