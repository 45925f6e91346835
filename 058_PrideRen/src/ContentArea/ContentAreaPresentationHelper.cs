/*
 * Builds the response parts that refresh a content area after its view changes. RefreshContentArea
 * picks a model factory by hosting location. UpdateContentAreaToolbar recomputes button status and
 * returns the toolbar state. RescanContentAreaVieOnGlobalFilterChanged chains the two after
 * dropping views tied to a user-global base reference or the data workbench.
 */
using System;
using System.Collections.Generic;
using PrideRen.Infrastructure;
using PrideRen.Model;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;

namespace PrideRen.ContentArea
{
    class ContentAreaPresentationHelper
    {
        private readonly IUserPresentationApplicationAccessor _appAccessor;
        private readonly ViewHostingModelFactory _viewHostingModelFactory;
        private readonly PresentationExplorerModelFactory _explorerModelFactory;
        private readonly ContentAreaModelFactory _contentAreaModelFactory;

        public ContentAreaPresentationHelper(IUserPresentationApplicationAccessor appAccessor, ViewHostingModelFactory viewHostingModelFactory,
            PresentationExplorerModelFactory explorerModelFactory, ContentAreaModelFactory contentAreaModelFactory)
        {
            _appAccessor = appAccessor;
            _viewHostingModelFactory = viewHostingModelFactory;
            _explorerModelFactory = explorerModelFactory;
            _contentAreaModelFactory = contentAreaModelFactory;
        }

        /// <summary>
        /// For ExplorerRightPart, aView is not used: the explorer comes from the application's
        /// current view, and the hosting id is derived from that explorer's id. Any other location,
        /// or an explorer request when the view has no explorer, throws InvalidOperationException.
        /// </summary>
        public ResponseModelPart RefreshContentArea(AlfaView aView, ViewHostingLocation location)
        {
            switch (location)
            {
                case ViewHostingLocation.ContentArea:
                    return _viewHostingModelFactory.Create(aView, location);
                case ViewHostingLocation.ExplorerRightPart:
                    var explorer = _appAccessor.PresentationApp.CurrentView.GetFirstExplorer();
                    if (explorer != null)
                        return _explorerModelFactory.CreateRightPartHostingModel(explorer.RightView, PresentationExplorerModel.GetRightViewHostingId(explorer.Id));
                    throw new System.InvalidOperationException("Refresh content area for explorer right part called with no explorer in the view.");
                default:
                    throw new System.InvalidOperationException($"Refresh content area called with incorrect view hosting location: {location}.");
            }
        }

        /// <summary>
        /// Update action buttons for the content area.  
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="bReloadCASettings"></param>
        /// <returns>
        /// null - when no update is required (no toolbar)
        /// </returns>
        public ConenteAreaToolbarStateModel UpdateContentAreaToolbar(AlfaView aView, bool bReloadCASettings = true)
        {
            // Throws ArgumentNullException when the view has no content-area object view. Button
            // status is updated first so the toolbar state built next reflects it, and a view
            // without a toolbar yields null.
            System.ArgumentNullException.ThrowIfNull(aView.ObjectViewForContenArea, nameof(aView.ObjectViewForContenArea));
            aView.ObjectViewForContenArea.UpdateToolbarButtonStatus(bReloadCASettings);
            return aView.ObjectViewForContenArea.Toolbar != null
                                                ? _contentAreaModelFactory.CreateToolbarState(aView)
                                                : null;
        }

        /// <summary>
        /// This is a lazy iterator, so nothing runs until it is enumerated. Items are removed and
        /// the area refreshed on the first MoveNext, and the toolbar is updated only when the
        /// caller asks for a second element. The toolbar part is left out when it is null.
        /// </summary>
        public IEnumerable<ResponseModelPart> RescanContentAreaVieOnGlobalFilterChanged(AlfaView contentAreaView)
        {
            contentAreaView.ObjectView.RemoveItemsByCondition(vw => vw.IsBaseReferenceUserGlobal() || vw.IsDataWorkbench);

            ResponseModelPart part = RefreshContentArea(contentAreaView, ViewHostingLocation.ContentArea);
            yield return part;

            var toolbar = UpdateContentAreaToolbar(contentAreaView);
            if (toolbar != null)
                yield return toolbar;
        }
    }
}
