using System.Linq;

namespace MibeNor.Model.Response
{
    /// <summary>
    /// Model for Dialog button
    /// </summary>
    public class DialogButtonElementModel
    {
        /// <summary>
        /// Get or sets the name of the event on server to invoke on button click.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public string Result { get; set; }

        /// <summary>
        /// Gets or sets the text shown on button.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text { get; set; }

        /// <summary>
        /// Defines if this button should be handled as default button of dialog. 
        /// Means that on same action (according to nativeHtml represented device) as default behvior of button it should 
        /// be process by default on client side (show as default button with hover effect and highlighting around it).
        /// </summary>
        /// <value>
        ///   <c>true</c> if is default; otherwise, <c>false</c>.
        /// </value>
        public bool? IsDefault { get; set; }

        /// <summary>
        /// Determines if this button causes closing dialog. If is <value>true</value> button should be process differently 
        /// with addiontal client-side logic which prevent from dialog hang-up.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is close button]; otherwise, <c>false</c>.
        /// </value>
        public bool? IsCloseButton { get; set; }
    }
}
