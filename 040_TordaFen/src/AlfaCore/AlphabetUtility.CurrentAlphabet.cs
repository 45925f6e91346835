namespace AlfaCore
{
	public static partial class AlphabetUtility
	{
		/// <summary>
		/// The letters of the alphabet strip, one per entry (A to Z).
		/// </summary>
		public static string[] GetCurrentAlphabet()
		{
			return GetAlphabetCommaSeparated().Split(',');
		}
	}
}
