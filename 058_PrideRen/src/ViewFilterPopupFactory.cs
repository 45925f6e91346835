/*
 * Creates the filter popup: the factory wraps an AlfaView in a ViewFilterSubView, registers it and
 * places it at the bottom right of the main content area under a translated "Filters" caption. The
 * subview is set to split off view filters and to use a stacked layout.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.Infrastructure;
using PrideRen.SubViews;

namespace PrideRen
{
    internal class ViewFilterPopupFactory : SubViewFactoryBase<AlfaView>
    {
        private ContentAreaGlobalFilterSubviewFactory _contentAreaGlobalFilterSubviewFactory;

        /// <summary>
        /// The global-filter factory is only stored here; Create does not use it.
        /// </summary>
        public ViewFilterPopupFactory(IAlfaPresentationManagerAccessor aPmAccessor, ContentAreaGlobalFilterSubviewFactory contentAreaGlobalFilterSubviewFactory) : base(aPmAccessor)
        {
            _contentAreaGlobalFilterSubviewFactory = contentAreaGlobalFilterSubviewFactory;
        }

        public override SubView Create(AlfaView aView)
        {
            SubView subView = new ViewFilterSubView(aView);
            // The subview is registered before its position, boundary and caption are set.
            RegisterSubView(subView);
            subView.Position = PositionType.RightBottom;
            subView.Boundary = Boundaries.MainContent;
            subView.Caption = Tr.Translate("Filters");
            return subView;
        }
    }

    internal class ViewFilterSubView : SubView
    {
        public override bool SplitOffViewFilters { get; protected set; } = false;

        public override bool StackedViewLayout { get; protected set; } = true;

        public ViewFilterSubView(AlfaView aView) : base(aView)
        {
            // The property initializer's false is replaced with true here, so every instance
            // splits off its view filters.
            SplitOffViewFilters = true;
            // The view is detached from any hosting subview reference.
            this.view.HostingSubView = null;
        }

        /// <summary>
        /// Left empty, so hiding triggers no extra action.
        /// </summary>
        public override void OnHide(PresentationEvent e)
        {
        }

        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
        }
    }
}
