namespace AlfaCore
{
	/// <summary>
	/// The version of the running build as the pages show it (the invalid-browser page names the
	/// version that needs a supported browser).
	/// </summary>
	public static class AlfaBuildVersion
	{
		/// <summary>
		/// The product version of the running system in its display form, e.g. "11.9.2".
		/// </summary>
		public static string BuildVersionFullNameInfo => AlfaProductVersion.ParseVersionToDisplay(AlfaProductVersion.Version);
	}
}
