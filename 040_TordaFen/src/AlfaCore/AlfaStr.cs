namespace AlfaCore
{
	/// <summary>
	/// Fixed texts that the core uses as values.
	/// </summary>
	public static class AlfaStr
	{
		/// <summary>
		/// The text that stands for an undefined (null) value, e.g. the empty entry of a nullable
		/// yes/no range: the empty string, which translates to itself.
		/// </summary>
		public const string StrNull = "";
	}
}
