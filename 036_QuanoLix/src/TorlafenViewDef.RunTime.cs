namespace QuanoLix
{
	/// <summary>
	/// Marks views that are built while the program runs (e.g. the view of a report) instead of
	/// being read from the model.
	/// </summary>
	public partial class AlfaViewDef
	{
		/// <summary>True for a view built at runtime; such a view is not stored in the model.</summary>
		public bool RunTime { get; set; }
	}
}
