/*
 * Subview for the show/hide-page popup. Its static strings name the view, its controls and its
 * global keys. After a submit that did not come from a combo box, it rebuilds the master
 * presentation's content-area object view and makes sure a menu item is open. It then adds a
 * refreshed content area and toolbar state to the response and updates the breadcrumbs.
 */
using QuanoLix;
using System;
using PrideRen.ContentArea;
using AlfaCore;
using MibeNor.Model.Response.AlfaControlModels;
using MibeNor.Model.Response;
using System.Linq;

namespace PrideRen.SubViews.PresObjButtonOpSubviews
{
    public class ContentAreaShowHidePageSubView : SubView
    {
        public static string AreaShowHidePageItem = "ca_show_hide_page_view";
        public static string ListControlName = "list_control";
        public static string CboControlName = "cbo_control";
        public static string Instance = "structure_ds_columns_instance";
        public static string POObjectDef = "POObjectDef";
        public static string PM = "_presentation_manager_";
        public static string UserSpecific = "UserSpecific";
        public static string IgnoreRefProperties = "IgnoreRefProperties";
        public static string ObjConfInst = "ObjConfInst";

        /// <summary>
        /// Only SplitOffViewFilters is set in the constructor, to false; StackedViewLayout keeps
        /// the auto-property default of false.
        /// </summary>
        public override bool SplitOffViewFilters { get; protected set; }
        public override bool StackedViewLayout { get; protected set; }

        private readonly ContentAreaPresentationHelper _presentationHelper;
        private readonly AlfaPresentationObject _masterPresentationObject;

        internal ContentAreaShowHidePageSubView(AlfaView aView, 
            AlfaPresentationObject masterPresentationObject, ContentAreaPresentationHelper presentationHelper) 
            : base(aView)
        {
            SplitOffViewFilters = false;
            _masterPresentationObject = masterPresentationObject;
            _presentationHelper = presentationHelper;
        }

        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
            // If no control matches the submit's ButtonId, c is null and the rebuild below still
            // runs.
            AlfaControl c = View.FindControlById(e.ButtonId);
            if(c != null && c.Type == "ComboBox")
            {
                // When filtering by content type, we do not want to do what we do here
                // (below). Because our ContainerView does not need to update its "Add content" button state.
                return;
            }

            // Any failure while rebuilding is written to the debug log and passed on to the
            // caller, so the submit reports the error.
            try
            {
                // With no master presentation object nothing is rebuilt and no response parts are
                // added.
                if (_masterPresentationObject != null)
                {
                    AlfaView masterPresentationView = _masterPresentationObject.View;
                    AlfaObjectView masterObjectView = masterPresentationView.ObjectViewForContenArea;

                    // The rebuild comes first, and the menu items read below come from the object
                    // view after it.
                    masterObjectView.View.RecreateObjectView();

                    //Menu selects the first item if user have not selected already.
                    AlfaButtonArray buttons = masterObjectView.TabRoot.MenuItems;
                    // Opens the first menu item only when none is selected; an empty menu opens
                    // nothing.
                    bool hasSelectedItem = buttons.Where(b => b.Selected).Any();
                    if (!hasSelectedItem && buttons.Count > 0)
                        masterObjectView.OpenItem(buttons[0].Id);

                    bool isExplorerView = masterPresentationView.Explorer != null;
                    // Example: a master view with an Explorer is refreshed in ExplorerRightPart,
                    // and one without is refreshed in ContentArea.
                    ViewHostingLocation hostLoc = isExplorerView ? ViewHostingLocation.ExplorerRightPart : ViewHostingLocation.ContentArea;

                    ResponseModelPart magicInitModel = _presentationHelper.RefreshContentArea(masterPresentationView, hostLoc);

                    // Response parts go in a fixed order: the content-area refresh first, then the
                    // toolbar state.
                    e.ResponseParts.Add(magicInitModel);

                    ConenteAreaToolbarStateModel toolbarState = _presentationHelper.UpdateContentAreaToolbar(masterPresentationView, true);
                    e.ResponseParts.Add(toolbarState);
                    

                    // Breadcrumbs are updated last, from the same event that holds the added
                    // parts.
                    pm.UpdateBreadcrumbs(e);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                throw;
            }

        }
    }
}
