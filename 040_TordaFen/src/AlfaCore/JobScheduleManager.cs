/*
 * Builds the job schedule manager from the model source's extension configuration, using the CORE
 * handler registered as JobScheduleManager.
 */
using QuanoLix;

namespace AlfaCore
{
	public static class JobScheduleManager
	{
		public static IJobScheduleManager CreateJobScheduleManager(AlfaModelSource ms)
		{
			AlfaExtensionManager aem = new AlfaExtensionManager(ms);
			aem.ReadXml();
			return aem.CreateCodeHandler<IJobScheduleManager>(AlfaExtensions.CORE, "SolutionManagerHandler", "JobScheduleManager");
		}
	}
}
