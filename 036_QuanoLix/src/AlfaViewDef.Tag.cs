namespace QuanoLix
{
	public partial class AlfaViewDef
	{
		/// <summary>
		/// A tag the designer that built the view puts on it (its designer type), so that views of
		/// one name built by different designers are told apart, as in the pager keys of data
		/// workbench views. Not stored.
		/// </summary>
		public string Tag { get; set; } = "";
	}
}
