/*
 * Explorer presentation object that reports client type "explorer". It holds an optional tree, an
 * optional right-hand view and content area, and optional resizable settings.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.AlfaContentArea;
using TalleRia.Models.ClientContentModels.SimpleControlModels;

namespace TalleRia.Models.PresentationObjectsClientModels
{
    public class PresentationExplorerClientModel : PresentationObjectClientModelBase
    {
        public ExplorerTreeClientModel? Tree { get; set; }

        public AlfaViewClientModel? RightView { get; set; }

        public AlfaContentAreaClientModel? RightContentArea { get; set; }

        public override string ClientPresentationType => "explorer";

        public AlfaResizableControlClientModel? Resizable { get; set; }
    }
}
