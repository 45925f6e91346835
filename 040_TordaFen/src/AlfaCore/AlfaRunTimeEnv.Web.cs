using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaRunTimeEnv
	{
		/// <summary>
		/// True when the web pages load the Skype web SDK for the users' presence (set by the web
		/// application at its start, AlfaSkypeRestClient.IsSkypeSDKUsed).
		/// </summary>
		public static bool UseSkypeSDK { get; set; }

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
	}
}
