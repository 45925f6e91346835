/*
 * Hosts the add-page dialog for a content area and handles what follows its submit. After the
 * submit, it recreates the object view of the master presentation object and opens the last menu
 * item of its tab root. It then returns a refreshed content area and an updated content area
 * toolbar as response parts, and updates the breadcrumbs. When no master presentation object was
 * passed in, the submit adds no response parts.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ContentAreaRepository;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen;
using PrideRen.ContentArea;
using PrideRen.Infrastructure;
using PrideRen.SubViews;
using PrideRen.SubViews.PresObjButtonOpSubviews;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace PrideRen
{
    public class AddPageToContentAreaSubview : SubView
    {
        public const string AddPage = "AddPage";
        private readonly ContentAreaPresentationHelper _presentationHelper;
        private readonly AlfaPresentationObject _masterPresentationObject;
        public static bool ShowStructureButton = true;
        public static string POObjectDef = "POObjectDef";
        /// <summary>
        /// Control name that AddPageToContentAreaSubviewHandler looks up with FindControl to read
        /// the caption typed for the new page.
        /// </summary>
        public static string PageCaption = "PageCaption";
        public override bool SplitOffViewFilters { get; protected set; }
        public override bool StackedViewLayout { get; protected set; }

        internal AddPageToContentAreaSubview(AlfaView aView, ContentAreaPresentationHelper presentationHelper, AlfaPresentationObject masterPresentationObject) : base(aView)
        {
            SplitOffViewFilters = false;
            _presentationHelper = presentationHelper;
            _masterPresentationObject = masterPresentationObject;
        }

        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
            try
            {
                if (_masterPresentationObject != null)
                {
                    var view = _masterPresentationObject .View;
                    // The object view is recreated before its menu items are read, so the items
                    // come from the rebuilt view.
                    view.RecreateObjectView();
                    var ov = view.ObjectViewForContenArea;
                    var menuItems = ov.TabRoot.MenuItems;
                    if (menuItems.Count > 0)
                    {
                        // The last menu item is opened; with three items, index 2 is opened. With
                        // no items nothing is opened, and the refresh below still runs.
                        var defBtn = menuItems[menuItems.Count - 1];
                        ov.OpenItem(defBtn.Id);
                    }
                    // A view shown inside an explorer is refreshed in the explorer's right part;
                    // any other view is refreshed in the content area.
                    ViewHostingLocation location = view.Explorer is not null ? ViewHostingLocation.ExplorerRightPart : ViewHostingLocation.ContentArea;
                    var response = _presentationHelper.RefreshContentArea(view, location);
                    e.ResponseParts.Add(response);
                    // The toolbar part is added after the content area part, and breadcrumbs are
                    // updated last from the same event.
                    var caModelPart = _presentationHelper.UpdateContentAreaToolbar(view, true);
                    e.ResponseParts.Add(caModelPart);
                    pm.UpdateBreadcrumbs(e);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
                // The exception is logged at debug level and rethrown unchanged, so the caller
                // still sees the failure.
                throw;
            }
        }
    }
}
