namespace QuanoLix
{
	public partial class AlfaDiagramNodeBase
	{
		/// <summary>
		/// The tag under which the web (Silverlight) diagram client shows the node's value, e.g. an
		/// indicator of a user item; empty when the node has none.
		/// </summary>
		public string SLTag { get; set; } = "";
	}
}
