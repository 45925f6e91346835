/*
 * Builds an explorer's client model from up to three parts: the tree, an optional right-hand view
 * or content area, and an optional resize setting. The tree is converted by the injected tree
 * converter, and the right-hand part by the view-hosting converter. Each nested converter yields
 * an async sequence, and only its first item is taken and cast to the expected client type. A
 * single result is yielded once the common properties are set.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.AlfaContentArea;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using TalleRia.Models.PresentationObjectsClientModels;
using MibeNor.Model.Response;
using DevExtreme.AspNet.Mvc;

namespace TalleRia.PresentationResponseConverters
{
    public class PresentationExplorerModelConverter : IPresentationModelToClientModelConverter<PresentationExplorerModel>
    {
        private readonly IPresentationModelToClientModelConverter<ExplorerTreeModel> _treeConverter;
        private readonly ViewHostingModelConverter _viewHostingConverter;

        public PresentationExplorerModelConverter(IPresentationModelToClientModelConverter<ExplorerTreeModel> treeConverter, ViewHostingModelConverter viewHostingConverter)
        {
            _treeConverter = treeConverter;
            _viewHostingConverter = viewHostingConverter;
        }

        /// <summary>
        /// The tree on the left; on the right the hosted view or content area. The tree's part can
        /// be resized from the side the model names, no narrower than its width.
        /// </summary>
        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(PresentationExplorerModel presModel)
        {
            // A null tree leaves Tree null. Otherwise FirstAsync throws if the tree converter
            // yields nothing, and the cast throws if its first item is not an
            // ExplorerTreeClientModel.
            var result = new PresentationExplorerClientModel
            {
                Tree = presModel.Tree == null ? null : (ExplorerTreeClientModel)await _treeConverter.Convert(presModel.Tree).FirstAsync()
            };

            var host = presModel.RightViewHost;
            if (host != null && !host.IsEmpty)
            {
                // A view model takes precedence over a content area when both are set. A missing
                // or empty host leaves both right-hand fields null.
                if (host.ViewModel != null)
                {
                    result.RightView = (AlfaViewClientModel)await _viewHostingConverter.ConvertView(host.ViewModel).FirstAsync();
                }
                else if (host.ContentAreaModel != null)
                {
                    result.RightContentArea = (AlfaContentAreaClientModel)await _viewHostingConverter.ConvertContentArea(host.ContentAreaModel, host.Location).FirstAsync();
                }
            }

            // The location name is matched to ResizeHandle ignoring case, so "right" matches
            // Right. An unknown name leaves Resizable null instead of throwing.
            if (!string.IsNullOrEmpty(presModel.ResizableHandleLocation) && Enum.TryParse(presModel.ResizableHandleLocation, true, out ResizeHandle handle))
            {
                result.Resizable = new AlfaResizableControlClientModel
                {
                    ContainerId = presModel.ExplorerTreeViewContainerId,
                    Options = new DxResizableClientModel { Handles = handle, MinWidth = presModel.ExplorerWidth }
                };
            }

            AlfaViewControlResponseCommonConverter.SetCommonProps(result, presModel);
            yield return result;
        }
    }
}
