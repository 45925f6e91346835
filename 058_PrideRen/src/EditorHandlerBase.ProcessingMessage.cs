namespace PrideRen
{
	public partial class EditorHandlerBase
	{
		/// <summary>
		/// The name of the views' processing-message control, which ShowProcessingMessage writes to.
		/// </summary>
		protected const string CtrId_htmProcessingMessage = "htmProcessingMessage";
	}
}
