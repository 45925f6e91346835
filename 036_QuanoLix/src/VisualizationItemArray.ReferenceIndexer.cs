namespace QuanoLix
{
	public partial class VisualizationItemArray
	{
		/// <summary>
		/// The item with the given reference (same match as FindByReference); null when there is none.
		/// </summary>
		public VisualizationItem this[AlfaReference aRef]
		{
			get { return FindByReference(aRef); }
		}
	}
}
