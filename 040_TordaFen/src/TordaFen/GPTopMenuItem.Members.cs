namespace AlfaCore
{
	public partial class GPTopMenuItem
	{
		private string tooltip = "";

		/// <summary>
		/// Tooltip of the menu item. Not written to nor read from the project's XML.
		/// </summary>
		public string Tooltip
		{
			get { return tooltip; }
			set { tooltip = value ?? ""; }
		}
	}
}
