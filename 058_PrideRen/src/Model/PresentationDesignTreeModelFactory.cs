/*
 * Builds the response model for a presentation design tree control: an explorer layout with a tree
 * on one side and the control's detail view hosted on the right. Create copies the common
 * presentation object properties first, then fills in the tree, the resize handle side, the width
 * and the right view host. A second method turns a designer menu into dynamic context menu content
 * keyed by a presentation object id.
 */
using System.Globalization;
using System.Linq;
using PrideRen.Expand;
using PrideRen.Infrastructure;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.ContextMenu;
using AlfaControl = PrideRen.AlfaControl;

namespace PrideRen.Model
{
    internal class PresentationDesignTreeModelFactory : AlfaPresObjectModelFactory
    {
        private readonly ExplorerTreeModelFactory _treeFactory;
        private readonly ExplorerContextMenuFactory _explorerContextMenuFactory;
        private readonly ViewHostingModelFactory _viewHostingModelFactory;

        public PresentationDesignTreeModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, PresentationObjectToolbarModelFactory toolbarFactory, PresentationObjectCaptionbarModelFactory captionbarFactory, ExplorerTreeModelFactory treeFactory, ExplorerContextMenuFactory explorerContextMenuFactory, ViewHostingModelFactory viewHostingModelFactory) : base(aPmAccessor, toolbarFactory, captionbarFactory)
        {
            _treeFactory = treeFactory;
            _explorerContextMenuFactory = explorerContextMenuFactory;
            _viewHostingModelFactory = viewHostingModelFactory;
        }
        
        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var presDesignControl = aControl.PresentationObject as AlfaPresentationDesignTree;
            var controlId = aControl.Id;

            var rm = new PresentationExplorerModel ();
            SetCommonPresentationObjectProperties(rm, aControl);
            var explorer = presDesignControl.Explorer;

            rm.ReserveSpaceForRightView = true;
            // The resize handle sits on the side that faces the right view, so it flips under a
            // right-to-left culture: such a culture gives "left", and any other gives "right".
            rm.ResizableHandleLocation = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? "left" : "right";
            rm.ExplorerWidth = presDesignControl.ExplorerWidth;

            // The tree id is the presentation object id with "_tree" appended, so an id of "P1"
            // gives "P1_tree".
            rm.Tree = _treeFactory.Create(explorer, aControl.PresentationObject.Id + "_tree", "", false, false, false);
            // The container id is derived from rm.Id, so it must be set after the common
            // properties have been copied onto rm.
            rm.ExplorerTreeViewContainerId = PresentationExplorerModel.GetExplorerTreeViewContainerId(rm.Id);

            var viewModel = _viewHostingModelFactory.Create(presDesignControl.DetailView, ViewHostingLocation.ExplorerRightPart) as ViewHostingModel;
            // The null-forgiving operator assumes that the hosting factory returns a
            // ViewHostingModel for this location.
            viewModel!.HostingElementId = PresentationExplorerModel.GetRightViewHostingId(presDesignControl.Id);
            rm.RightViewHost = viewModel;

            return rm;
        }

        public ResponseModelPart CreateDynamicContextMenuContentResponseModel(string presObjId, Expand.WebDesignerMenu menu)
        {
            // The menu items are collected into an array, and Id ties the returned content to the
            // presentation object that asked for it.
            return new DynamicContextMenuContentModel
            {
                Id = presObjId,
                Items = _explorerContextMenuFactory.CreateDynamicMenuItems(menu).ToArray()
            };
        }
    }
}
