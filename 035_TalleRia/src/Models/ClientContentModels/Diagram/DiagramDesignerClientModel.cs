/*
 * Describes a diagram designer control for the client. It holds popup options, HTML and script
 * content, the diagram graph, two toolbars, a toolbox list and several availability flags. The
 * constructor sets Type to "diagram_designer", so every instance built through it carries that tag
 * without the caller setting it.
 */
using TalleRia.Models.ClientContentModels.DxAutocomplete;
using TalleRia.Models.ClientContentModels.DxMenu;
using TalleRia.Models.ClientContentModels.DxToolbar;
using MibeNor.Model.Response.AlfaControlModels.Diagram;

namespace TalleRia.Models.ClientContentModels.Diagram
{
    public class DiagramDesignerClientModel : AlfaControlClientModelBase
    {
        public DiagramDesignerClientModel()
        {
            Type = "diagram_designer";
        }
        public DxPopupClientModel? Options { get; set; }
        public string? ContentHtml { get; set; }
        /// <summary>
        /// Unlike the dialog model, whose ContentScript is a DiagramDesignerClientModel, this
        /// ContentScript is a DiagramDesignerModel from the response-model namespace.
        /// </summary>
        public DiagramDesignerModel? ContentScript { get; set; }
        public DGraph? Diagram { get; set; }                
        public int? IdCounter { get; set; }

        public string? OverviewId { get; set; }
        public string? ContextMenuId { get; set; }
        public string? DiagramCaption { get; set; }
        public string? LastUpdateText { get; set; }
        /// <summary>
        /// ActionToolbar and RightActionToolbar share one type, so either one can carry any toolbar
        /// content.
        /// </summary>
        public AlfaPresentationToolbarContentClientModel? ActionToolbar { get; set; }
        public AlfaPresentationToolbarContentClientModel? RightActionToolbar { get; set; }


        public DxListClientModel? Toolbox { get; set; }


        public string? PresentationObjectId { get; set; }
        public bool? PasteAvailable { get; set; }
        public bool? GenNetAvailable { get; set; }
        public bool? HasNewerVersion { get; set; }
    }
}
