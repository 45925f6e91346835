/*
 * Response part that sets up the diagram designer. It holds the DGraph to display and the IDs of
 * the container, overview, action toolbar, toolbox and context menu elements. It also holds the
 * captions and status text, the left and right toolbars, the toolbox contents, and the nullable
 * flags PasteAvailable, GenNetAvailable and HasNewerVersion.
 */
using System;

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DiagramDesignerModel : ResponseModelPart
    {
        public DGraph Diagram { get; set; }

        public String ContainerId { get; set; }

        public String OverviewId { get; set; }

        public String ActionToolbarId { get; set; }

        public String ToolboxId { get; set; }

        public String ContextMenuId { get; set; }

        public String DiagramCaption { get; set; }

        public String LastUpdateText { get; set; }

        public String OverviewCaption { get; set; }

        public MenuModel LeftToolbar { get; set; }

        public MenuModel RightToolbar { get; set; }

        public DiagramDesignerToolboxModel Toolbox { get; set; }

        public bool? PasteAvailable { get; set; }

        public bool? GenNetAvailable { get; set; }

        public bool? HasNewerVersion { get; set; }

        public String StatusMessage { get; set; }
    }
}
