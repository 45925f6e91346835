namespace MibeNor.Model.Response
{
    /// <summary>
    /// Model for text part with details
    /// </summary>
    public class DialogMessageElementPartDetailsText : DialogMessageElementPart
    {
        /// <summary>
        /// Gets or sets the message text.
        /// </summary>
        /// <value>
        /// The message text.
        /// </value>
        public string MessageText { get; set; }

        /// <summary>
        /// Gets or sets the message details text.
        /// </summary>
        /// <value>
        /// The message details text.
        /// </value>
        public string MessageDetailsText { get; set; }
    }
}
