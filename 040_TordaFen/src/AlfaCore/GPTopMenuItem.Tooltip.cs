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

		/// <summary>
		/// A menu item pasted onto a top-level item becomes its new sub-item (sub-items hold none).
		/// </summary>
		protected override GPDesignerNode CreatePastedChild(GPDesignerNodeType aType)
		{
			return (aType == GPDesignerNodeType.TopMenuItem && TopLevel) ? AddItem("") : null;
		}
	}
}
