/*
 * Turns the view to show at a given hosting location into a ViewHostingModel that carries either a
 * view model or a content area model. Create makes that choice from the location and from whether
 * the view has an object view for a content area. When no view is given outside a subview, it
 * builds an empty generated view so the location still gets a view model. The two helper methods
 * accept only object views, call Create with a fixed location, and then set the host element id.
 * For any other view type they return null.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    public class ViewHostingModelFactory : BasePresentationFactory
    {
        /// <summary>
        /// Used for every branch that hosts a plain view model, including the generated empty view.
        /// </summary>
        private readonly IViewModelFactory _viewModelFactory;
        /// <summary>
        /// Used only when the view has an object view for a content area and is not itself a
        /// content area item.
        /// </summary>
        private readonly ContentAreaModelFactory _contentAreaModelFactory;
        public ViewHostingModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, IViewModelFactory viewModelFactory, ContentAreaModelFactory contAreaModelFactory) : base (aPmAccessor) 
        {
            _viewModelFactory = viewModelFactory;
            _contentAreaModelFactory = contAreaModelFactory;
        }
        /// <summary>
        /// The SubView check runs first, so a subview is always built as a view model even if it
        /// has a content area object view. The result is typed as ResponseModelPart, so callers
        /// cast it back to ViewHostingModel.
        /// </summary>
        public ResponseModelPart Create(AlfaView currentView, ViewHostingLocation aLocation)
        {
           ViewHostingModel  hostingModel  = null;
           if (aLocation == ViewHostingLocation.SubView)
            {
                AlfaViewModel viewModel = _viewModelFactory.Create(currentView, false) as AlfaViewModel;
                hostingModel = new ViewHostingModel(aLocation)
                {
                    ViewModel = viewModel,
                };
            }
           else if (currentView != null)
            {
                // A view with an object view for a content area is hosted as a content area model.
                // The exception is ContentAreaItem, which renders the view itself so the
                // content area does not host itself again.
                if (currentView.ObjectViewForContenArea != null && aLocation != ViewHostingLocation.ContentAreaItem)
                {
                    ContentAreaModel model = _contentAreaModelFactory.Create(currentView.ObjectViewForContenArea) as ContentAreaModel;
                    hostingModel = new ViewHostingModel(aLocation)
                    {
                        ContentAreaModel = model,
                    };
                }
                else
                {
                    AlfaViewModel viewModel = _viewModelFactory.Create(currentView, false) as AlfaViewModel;
                    // Only the main content location takes its read-only flag from the view mode;
                    // other locations leave IsReadOnly as the view model factory set it.
                    if (aLocation ==ViewHostingLocation.MainContent)
                    {
                        viewModel.IsReadOnly = currentView.ViewMode == AppViewMode.ReadOnly;
                    }
                    hostingModel = new ViewHostingModel(aLocation)
                    {
                        ViewModel = viewModel,
                    };
                }
            }
           else //Empty main area view
            {
                // A new guid in the name keeps each generated empty view's name distinct from
                // every other one.
                AlfaView emptyView = new AlfaView(pm.ModelSource, new AlfaViewDef(), "emptyView_" + AlfaGuid.New());
                AlfaViewModel viewModel = _viewModelFactory.Create(emptyView, false) as AlfaViewModel;
                hostingModel = new ViewHostingModel(aLocation)
                {
                    ViewModel = viewModel,
                };
            }
            return hostingModel;
        }

        /// <summary>
        /// The ContentAreaItem location makes Create build a view model instead of wrapping the
        /// view in another content area model. Views that are not object views give null, so
        /// callers must check the result.
        /// </summary>
        public ViewHostingModel CreateContentAreaItemHostingModel(AlfaView aView, string aHostId)
        {
            ViewHostingModel contentAreaItemViewHostingModel = null;

            if (aView.ViewType == AlfaViewType.ObjectView)
            {
                contentAreaItemViewHostingModel =  Create(aView, ViewHostingLocation.ContentAreaItem) as ViewHostingModel;
                contentAreaItemViewHostingModel.HostingElementId = aHostId;
               
            }
            return contentAreaItemViewHostingModel;
        }
        /// <summary>
        /// The same as the content area item helper, but Create takes the SubView branch, which
        /// always produces a view model.
        /// </summary>
        public ViewHostingModel CreateSubViewHostingModel(AlfaView aView, string aHostId)
        {
            ViewHostingModel subViewHostingModel = null;
            if (aView.ViewType == AlfaViewType.ObjectView)
            {
                subViewHostingModel = Create(aView, ViewHostingLocation.SubView) as ViewHostingModel;
                subViewHostingModel.HostingElementId= aHostId;
            }
            return subViewHostingModel;    
        }
    }
}
