namespace AlfaCore
{
	/// <summary>
	/// A document folder that a use case of the document manager offers: its display name and its
	/// path in the document folder tree.
	/// </summary>
	public class IDocFolder
	{
		public string Name { get; set; } = "";
		public string Path { get; set; } = "";
	}
}
