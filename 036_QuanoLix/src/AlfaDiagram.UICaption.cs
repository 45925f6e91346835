namespace QuanoLix
{
	public partial class AlfaDiagram
	{
		/// <summary>
		/// The name shown to the user for the diagram: its caption, or its name where it has none.
		/// </summary>
		public string GetUICaption()
		{
			return string.IsNullOrEmpty(Caption) ? Name : Caption;
		}
	}
}
