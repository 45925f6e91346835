namespace QuanoLix
{
	///<summary>
	///The version of the Alfa database that the running system works with. Buffers, dictionaries
	///and translations read and write the format of this version; a restore sets an archive's own
	///version while it reads it (AlfaRunTimeEnv.AdbVersion) and the database check compares the
	///database's own version with it.
	///</summary>
	public static class AlfaDBVersion
	{
		///<summary>
		///The database version number: that of the current product (AlfaProductVersions.V11092), at
		///or above every version the stream readers distinguish, as the writers always write the
		///newest layout.
		///</summary>
		public static int Version { get; set; } = 11092001;
	}
}
