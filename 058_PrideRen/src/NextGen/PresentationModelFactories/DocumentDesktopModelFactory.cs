/*
 * Builds the explorer-style response model for a document desktop, with an explorer tree and a
 * right-hand view that hosts a dataset rendering of the same control. Create fills the common
 * properties, the tree and the sizing, then asks CreateExplorerNodeContentViewModel for the right
 * part. That method briefly changes the control's and presentation object's ids and bar flags, so
 * the dataset factory renders a bare copy with separate ids. It then restores them before building
 * the view and hosting ids.
 */
using AlfaCore;
using PrideRen.Infrastructure;
using PrideRen.Model;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using System.Globalization;

namespace PrideRen.NextGen.PresentationModelFactories {
	internal class DocumentDesktopModelFactory : AlfaPresObjectModelFactory {
		private readonly ExplorerTreeModelFactory _treeFactory;
		private readonly PresentationDatasetModelFactory _presentationDatasetModelFactory;

		public DocumentDesktopModelFactory(IAlfaPresentationManagerAccessor aPmAccessor,
			PresentationObjectToolbarModelFactory toolbarFactory, PresentationObjectCaptionbarModelFactory captionbarFactory,
			ExplorerTreeModelFactory treeFactory, PresentationDatasetModelFactory presentationDatasetModelFactory)
			: base(aPmAccessor, toolbarFactory, captionbarFactory) {
			_treeFactory = treeFactory;
			_presentationDatasetModelFactory = presentationDatasetModelFactory;
		}
		public override ResponseModelPart Create(AlfaControl aControl) {
			var model = new PresentationExplorerModel();
			SetCommonPresentationObjectProperties(model, aControl);
			// Expects an AlfaDocumentDesktop; any other type gives null here, and the
			// ExplorerWidth read below throws.
			var docDesktop = aControl.PresentationObject as AlfaDocumentDesktop;
			// Right-to-left cultures put the resize handle on the left, all others on the right.
			model.ResizableHandleLocation = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? "left" : "right";
			model.ReserveSpaceForRightView = true;
			model.ExplorerWidth = docDesktop.ExplorerWidth;
			model.Tree = _treeFactory.Create(docDesktop.Explorer, docDesktop.Id + "_tree", string.Empty, false, false, null);
			model.Tree.ContextMenu = null;
			model.RightViewHost = CreateExplorerNodeContentViewModel(aControl);
			model.ExplorerTreeViewContainerId = PresentationExplorerModel.GetExplorerTreeViewContainerId(model.Id);
			return model;
		}

		public ViewHostingModel CreateExplorerNodeContentViewModel(AlfaControl aControl) {
			var presObjectId = aControl.Id;
			var po = aControl.PresentationObject;
			var presObjectPoId = po.Id;
			var objectHasCaptionBar = po.ObjectDef.HasCaptionBar;
			// Bars are switched off and ids suffixed so the dataset model renders without caption
			// bar or toolbar, under ids distinct from the explorer's own.
			po.ObjectDef.HasCaptionBar = false;
			var objectHasToolBar = po.HasToolBar;
			po.HasToolBar = false;
			aControl.Id = aControl.Id + "_node_content";
			po.Id = po.Id + "_po_node_content";
			var datasetControl = (AlfaControlModelBase)_presentationDatasetModelFactory.Create(aControl);
			// Events raised by the nested dataset are attributed to the original presentation
			// object id, not the suffixed one.
			datasetControl.EventsOwnerId = presObjectPoId;
			// Restoring before the lines below matters: the view id and hosting id are built from
			// the original po.Id, giving "X_node_content_view" rather than
			// "X_po_node_content_node_content_view".
			aControl.Id = presObjectId;
			po.Id = presObjectPoId;
			po.HasToolBar = objectHasToolBar;
			po.ObjectDef.HasCaptionBar = objectHasCaptionBar;
			// The nested control's rectangle is zeroed on all four sides.
			datasetControl.Rectangle.Top = datasetControl.Rectangle.Bottom = datasetControl.Rectangle.Left = datasetControl.Rectangle.Right = 0;
			var view = new AlfaViewModel { Id = po.Id + "_node_content_view" };
			view.Controls.Add(datasetControl);
			return new ViewHostingModel(ViewHostingLocation.ExplorerRightPart) {
				ViewModel = view,
				HostingElementId = PresentationExplorerModel.GetRightViewHostingId(aControl.PresentationObject.Id),
			};
		}
	}
}
