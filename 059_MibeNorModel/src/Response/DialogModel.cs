using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    /// <summary>
    /// Model for displaying modal dialog on client. It usually shown by client as reaction of close model exception on server.
    /// </summary>
    /// <seealso cref="MibeNor.Model.Response.ResponseModelPart" />
    public class DialogModel : ResponseModelPart
    {
        /// <summary>
        /// Default height of the Dialog.
        /// </summary>
        public const int DefaultMessageDialogHeight = 400;

        /// <summary>
        /// Default width of the Dialog.
        /// </summary>
        public const int DefaultMessageDialogWidth = 600;
        /// <summary>
        /// Gets or sets the list of messages displayed on dialog.
        /// </summary>
        /// <value>
        /// The messages.
        /// </value>
        public IList<DialogMessageElementModel> Messages { get; set; }

        /// <summary>
        /// Gets or sets the list of buttons.
        /// </summary>
        /// <value>
        /// The buttons.
        /// </value>
        public IList<DialogButtonElementModel> Buttons { get; set; }

        public string CloseEventTypeName { get; set; }

        /// <summary>
        /// Starts null, which is distinct from an explicit false.
        /// </summary>
        public bool? ReloadOnClose { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the type of the styling message.
        /// </summary>
        /// <value>
        /// The type of the styling message.
        /// </value>
        public string StylingMessageType { get; set; }

        /// <summary>
        /// Gets or sets the conclusion text.
        /// </summary>
        /// <value>
        /// The conclusion text.
        /// </value>
        public string ConclusionText { get; set; }

        /// <summary>
        /// The color strings start null, and no format is checked here.
        /// </summary>
        public string ButtonBackColor { get; set; }
        public string ButtonTextColor { get; set; }
        public string TitleBackColor { get; set; }
        public string TitleTextColor { get; set; }
        /// <summary>
        /// Width and Height start at 0, not at DefaultMessageDialogWidth and
        /// DefaultMessageDialogHeight (600 by 400), so set them explicitly to use those values.
        /// </summary>
        public int Width { get; set; }

        public int Height { get; set; }

    }
}
