namespace AlfaCore
{
	public partial class AlfaTranslationManager
	{
		/// <summary>
		/// The kinds of translatable text: plain text or rich (formatted) text. The name is
		/// compared with the text type strings that callers pass (IS_RICH_TEXT column).
		/// </summary>
		public enum AlfaTranslatableTextTypes
		{
			plain,
			rich,
		}

		/// <summary>
		/// Who started a scan of the originals. The name is written to the rescan log
		/// (column EXECUTEDBY); Undefined writes no log entry.
		/// </summary>
		public enum ScanExecutedBy
		{
			Undefined,
			None,
			REGULAR,
			Internal,
			User,
			UserAction,
			Manual,
			Cmd,
			Scan,
			Caches,
			Vocabularies,
			VocabularyManager,
			Designer,
			sebDesigner,
			DeveloperStudio,
			MetaModelMgr,
			CommandTranslate,
			ExportWithUniqueIds,
			ImportOriginals,
			git
		}
	}
}
