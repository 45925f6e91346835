namespace MibeNor.Model.Response
{
    /// <summary>
    /// Model for icon displayed on dialog
    /// </summary>
    public class DialogMessageElementPartIcon : DialogMessageElementPart
    {
        /// <summary>
        /// Gets or sets the icon to display.
        /// </summary>
        /// <value>
        /// The icon.
        /// </value>
        public IconModel Icon { get; set; }

    }
}
