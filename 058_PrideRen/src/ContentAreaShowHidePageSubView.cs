/*
 * Refreshes a content area's object view after a submit and adds the refreshed content and toolbar
 * state to the response. The constructor stores the presentation helper, which OnAfterSubmitView
 * uses to build the response parts. Hiding the sub view disposes its view.
 */
using System;
using System.Linq;
using QuanoLix;

namespace PrideRen;

public class ContentAreaShowHidePageSubView : AlfaPresentationObjectSubView
{
    private readonly ContentArea.ContentAreaPresentationHelper _presentationHelper;

	#region Constants

	public static string AreaShowHidePageItem = "ca_show_hide_page_view";
    public static string ListControlName = "list_control";
    public static string CboControlName = "cbo_control";
    public static string Instance = "structure_ds_columns_instance";
    public static string POObjectDef = "POObjectDef";
    public static string PM = "_presentation_manager_";
    public static string UserSpecific = "UserSpecific";
    public static string IgnoreRefProperties = "IgnoreRefProperties";
    public static string ObjConfInst = "ObjConfInst";

	#endregion

	#region Ctor

	internal ContentAreaShowHidePageSubView(
        AlfaView aView,
        ContentArea.ContentAreaPresentationHelper presentationHelper) : base(aView)
	{
		SplitOffViewFilters = false;
        _presentationHelper = presentationHelper;
    }

    #endregion

    #region Interface implementation

    public override void OnHide(PresentationEvent e)
    {
        // The null-conditional call makes hiding a no-op when no view exists.
        view?.Dispose();
    }

    public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
    {
        var mainObject = View.Globals[GlobalVarsObjectKey] as AlfaPresentationObject;
        var buttonControl = View.FindControlById(e.ButtonId);
        // A submit fired from a ComboBox returns before any refresh, so no response parts are
        // added.
        if (buttonControl != null && buttonControl.Type == "ComboBox")
        {
            return;
        }

        try
        {
            // Without a presentation object in the view globals, the submit adds nothing to the
            // response.
            if (mainObject != null)
            {
                var aView = mainObject.View;
                var areaView = aView.ObjectViewForContenArea;
                areaView.View.RecreateObjectView();
                var menuItems = areaView.TabRoot.MenuItems;
                // Opens the first tab only if there are items and none is selected; with three
                // unselected items, item 0 is opened.
                if (!menuItems.Where(b => b.Selected).Any() && menuItems.Count > 0)
                {
                    areaView.OpenItem(menuItems[0].Id);
                }

                // With an explorer present, the refreshed view is hosted in the explorer's right
                // part; otherwise it is hosted in the content area.
                var hostingLocation = aView.Explorer != null
                    ? MibeNor.Model.Response.ViewHostingLocation.ExplorerRightPart
                    : MibeNor.Model.Response.ViewHostingLocation.ContentArea;

                // The content part is added before the toolbar state, and breadcrumbs are updated
                // last.
                var responseModelPart = _presentationHelper.RefreshContentArea(aView, hostingLocation);
                e.ResponseParts.Add(responseModelPart);

                var toolbarStateModel = _presentationHelper.UpdateContentAreaToolbar(aView);
                e.ResponseParts.Add(toolbarStateModel);

                pm.UpdateBreadcrumbs(e);
            }
        }
        catch (Exception ex)
        {
            // Any failure is logged and passed on to the caller, so the submit reports the error.
            LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
            throw;
        }
    }
    #endregion
}
