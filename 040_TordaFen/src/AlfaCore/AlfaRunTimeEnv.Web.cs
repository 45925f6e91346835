using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaRunTimeEnv
	{
		/// <summary>
		/// Makes the given manager (the main model source's) the runtime's assembly manager.
		/// </summary>
		public static void SetAssemblyManager(AlfaAssemblyManager anAssemblyManager)
		{
			lock (LockObject)
			{
				_asmManager = anAssemblyManager;
			}
		}

		/// <summary>
		/// The last known Skype presence of each user, kept as the Teams presence is (same cache rules).
		/// </summary>
		public static TeamsUserStatusCache SkypeUserCache = new TeamsUserStatusCache();
	}
}
