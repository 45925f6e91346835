namespace MibeNor.Model.Response
{
    /// <summary>
    /// Represents part of dialog with messages and icons.
    /// </summary>
    /// <seealso cref="MibeNor.Model.Response.DialogMessageElementPart" />
    public class DialogMessageElementPartText : DialogMessageElementPart
    {
        /// <summary>
        /// Plain text. Any sub-parts go in the inherited Items list.
        /// </summary>
        public string Text { get; set; }
    }
}
