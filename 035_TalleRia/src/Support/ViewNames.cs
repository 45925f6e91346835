/*
 * Maps view identifiers to the strings passed when a view is rendered, grouped by area. Entries
 * defined with nameof carry only a bare view name, which the view engine has to locate. The other
 * entries carry a full app-relative .cshtml path to one fixed file. Because every member is const,
 * the values are compiled into the code that uses them, so changing a value means rebuilding those
 * callers.
 */
namespace TalleRia.Support
{
    /// <summary>Names of all views located in TalleRia.</summary>
    public static class ViewNames
    {
        // ContentArea
        public const string ContentAreaView = nameof(ContentAreaView);
        /// <summary>
        /// nameof gives the constant's own identifier, so this value is "ContentAreaItemView", and
        /// renaming the constant also changes the view name that is looked up.
        /// </summary>
        public const string ContentAreaItemView = nameof(ContentAreaItemView);
        public const string ContentAreaPageView = nameof(ContentAreaPageView);
        public const string ContentAreaPageTabTemplateView = nameof(ContentAreaPageTabTemplateView);

        // Global
        public const string Landing = nameof(Landing);
        public const string Login = nameof(Login);
        public const string Logout = nameof(Logout);
        /// <summary>
        /// Error is a fixed path to one shared file, while its Landing, Login and Logout neighbours
        /// are bare names left to lookup.
        /// </summary>
        public const string Error = "~/Views/Shared/Error.cshtml";

        // UI Shell
        public const string AlfaDesignView = "~/Views/Shared/AlfaDesignView.cshtml";
        /// <summary>
        /// AlfaView is a bare name, unlike the path-based AlfaDesignView above it, so only this one
        /// depends on where the engine searches.
        /// </summary>
        public const string AlfaView = nameof(AlfaView);

        // Element Control Views
        public const string DesignInfoToolbarItemView = "~/ControlViews/DesignInfoToolbarItemView.cshtml";
        /// <summary>
        /// The "~" prefix makes each path relative to the application root, so these files must
        /// stay under ControlViews or the paths must change with them.
        /// </summary>
        public const string CaptionbarItemView = "~/ControlViews/CaptionbarItemView.cshtml";
        public const string EditDialogView = "~/ControlViews/EditDialogView.cshtml";
        public const string SubViewView = "~/ControlViews/SubViewView.cshtml";
        public const string MessageDialogView = "~/ControlViews/MessageDialogView.cshtml";
        public const string DialogTitleView = "~/ControlViews/DialogTitleView.cshtml";
        public const string PresentationPageImageView = "~/ControlViews/PresentationPageImageView.cshtml";
        public const string PropertyGridView = "~/ControlViews/PropertyGridView.cshtml";
        public const string ExplorerTreeView = "~/ControlViews/ExplorerTreeView.cshtml";
        public const string AboutBriritorDialogView = "~/ControlViews/AboutBriritorDialogView.cshtml";
        public const string DiagramDesignerDialogView = "~/ControlViews/DiagramDesignerDialogView.cshtml";
        public const string MastheadNotificationIconTemplateView = "~/ControlViews/MastheadNotificationIconTemplateView.cshtml";
        public const string MainNavigationMenuItemTemplateView = "~/ControlViews/MainNavigationMenuItemTemplateView.cshtml";
        public const string EventNotificationsBoxTemplateView = "~/ControlViews/EventNotificationsBoxTemplateView.cshtml";
        public const string EventNotificationsTabTitleTemplateView = "~/ControlViews/EventNotificationsTabTitleTemplateView.cshtml";
        /// <summary>
        /// The file name here says AccordionControlItem, not the constant's AccordionItem, so
        /// searching for the constant name won't find the file.
        /// </summary>
        public const string AccordionItemTemplateView = "~/ControlViews/AccordionControlItemTemplateView.cshtml";
        public const string AccordionItemTitleTemplateView = "~/ControlViews/AccordionControlItemTitleTemplateView.cshtml";
        public const string MenuItemIconOnRightTemplateView = "~/ControlViews/MenuItemIconOnRightTemplateView.cshtml";
        public const string MenuItemSvgSupportTemplateView = "~/ControlViews/MenuItemSvgSupportTemplateView.cshtml";
        public const string IconView = "~/ControlViews/IconView.cshtml";
        public const string SystemMessageToastView = "~/ControlViews/SystemMessageToastView.cshtml";
        /// <summary>
        /// BoolObjectValueView points to the HierarchyDatasetCellBoolView file, which has a
        /// different name.
        /// </summary>
        public const string BoolObjectValueView = "~/ControlViews/HierarchyDatasetCellBoolView.cshtml";
        public const string DiagramDesignerToolboxItemTemplateView = "~/ControlViews/DiagramDesignerToolboxItemTemplateView.cshtml";
        public const string NoDataSearchView = "~/ControlViews/NoDataSearchView.cshtml";
        /// <summary>
        /// The constant is spelled MastHead but the path is spelled Masthead; the path has to match
        /// the file's real casing.
        /// </summary>
        public const string MastHeadFavouriteButtonTemplateView = "~/ControlViews/MastheadFavouriteButtonTemplateView.cshtml";
        public const string MastHeadProfileSwitcherItemView = "~/ControlViews/MastheadProfileSwitcherItemView.cshtml";
        public const string BreadcrumbView = "~/ControlViews/BreadcrumbView.cshtml";
        public const string DataQualityFindingsBoxTemplateView = "~/ControlViews/DataQualityFindingsBoxTemplateView.cshtml";
        public const string MastheadDropDownButtonItemView = "~/ControlViews/MastheadDropDownButtonItemView.cshtml";
        /// <summary>
        /// New path entries follow the same "~/ControlViews/Name.cshtml" pattern.
        /// </summary>
        public const string TableOfContentItemTemplateView = "~/ControlViews/TableOfContentItemTemplateView.cshtml";

    }
}
