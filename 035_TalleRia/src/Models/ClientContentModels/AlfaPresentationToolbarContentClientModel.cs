/*
 * Toolbar model typed "presentation-toolbar" for a presentation object. It holds optional toolbar
 * content and the ids of the parent view, presentation object, container and page, plus an
 * optional title, graphics type and breadcrumb div id.
 */
using TalleRia.Models.ClientContentModels.DxToolbar;
using TalleRia.Models.ClientContentModels.SimpleControlModels;

namespace TalleRia.Models.ClientContentModels
{
    public class AlfaPresentationToolbarContentClientModel : AlfaControlClientModelBase
    {
        public AlfaPresentationToolbarContentClientModel()
        {
            Type = "presentation-toolbar";
        }

        public ToolbarClientModel?  Content { get; set; }
        /// <summary>
        /// Nullable and null by default, so it has three states: unset, true or false.
        /// </summary>
        public bool? IsUpdate { get; set; } = null;

        public string? ParentViewId { get; set; }

        public string? PresentationObjectId { get; set; }
        public string? PresentationObjectContainerId { get; set; }

        public string? Title { get; set; } = null;

        public string? GraphicsType { get; set; } = null;

        public string? PageId { get; set; }

        public string? BreadcrumbDivId { get; set; } = null;
    }
}
