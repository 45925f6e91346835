namespace QuanoLix
{
	///<summary>
	///The version of the Alfa database that the running system works with. Buffers, dictionaries
	///and translations read and write the format of this version; the runtime sets it
	///(AlfaRunTimeEnv.AdbVersion) and the database check compares the database's own version with it.
	///</summary>
	public static class AlfaDBVersion
	{
		///<summary>
		///The database version number; 0 until the runtime sets it.
		///</summary>
		public static int Version { get; set; }
	}
}
