namespace AlfaCore
{
	/// <summary>
	/// The letters of the alphabet strips (the character control that filters lists by first
	/// letter).
	/// </summary>
	public static partial class AlphabetUtility
	{
		/// <summary>
		/// The letters A to Z, separated by commas ("A,B,...,Z").
		/// </summary>
		public static string GetAlphabetCommaSeparated()
		{
			char[] letters = new char[26];
			for (int i = 0; i < letters.Length; i++)
			{
				letters[i] = (char)('A' + i);
			}
			return string.Join(",", letters);
		}
	}
}
