using MibeNor.Model.Response.AlfaControlModels.Diagram;

namespace MibeNor.Model.Response
{
    /// <summary>
    /// Model for displaying modal dialog with Diagram.
    /// </summary>
    /// <seealso cref="MibeNor.Model.Response.ResponseModelPart" />
    public class DiagramDesignerDialogModel : ResponseModelPart
    {
        /// <summary>
        /// Gets or sets the diagram elements model.
        /// </summary>
        /// <value>
        /// The diagram elements model.
        /// </value>
        public DiagramDesignerModel DesignerModel
        {
            get;
            set;
        }

        public string DialogCaption { get; set; }
        /// <summary>
        /// Buttons starts null rather than empty, so readers must handle a missing list.
        /// </summary>
        public System.Collections.Generic.IList<DialogButtonElementModel> Buttons { get; set; }

        /// <summary>
        /// Starts null unless set. EditDialogModel has a member with the same name.
        /// </summary>
        public string CrossClickEventName { get; set; }
    }
}
