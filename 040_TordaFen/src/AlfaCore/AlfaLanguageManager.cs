namespace AlfaCore
{
	/// <summary>
	/// Culture ids (LCIDs) with a fixed role in the translation of the model.
	/// </summary>
	public static class AlfaLanguageManager
	{
		/// <summary>
		/// English (United States), the language the originals are written in.
		/// </summary>
		public const int LANGUAGE_US = 1033;
	}
}
