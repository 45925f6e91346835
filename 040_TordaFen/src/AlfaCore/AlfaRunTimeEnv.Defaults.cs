namespace AlfaCore
{
	public partial class AlfaRunTimeEnv
	{
		/// <summary>
		/// The culture (LCID) of the meta model's original texts: English (United States). The
		/// vocabulary stores it as ORIG_CULTURE of those originals.
		/// </summary>
		public const int CULTURE = 1033;

		/// <summary>
		/// The physical path of the temporary folder itself (GetTmpPhysFileName with no file name).
		/// </summary>
		public static string GetTmpPhysFileName()
		{
			return _pathManager.GetTempFolderPhysicalPath();
		}
	}
}
