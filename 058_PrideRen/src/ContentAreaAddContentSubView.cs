/*
 * A subview for adding content to a content area. After a submit, it rebuilds the presentation
 * object's object-view tree and sends back a refreshed content area and the toolbar state. The
 * ItemsAdded flag is passed through the view's globals: only its presence matters, it is read once
 * on submit and then removed. Hiding the subview only disposes its view.
 */
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using QuanoLix;
using PrideRen.ContentArea;
using PrideRen;
using System;
using System.Linq;

namespace PrideRen
{
    /// <summary>
    /// A subview to add content to a content area
    /// </summary>
    public class ContentAreaAddContentSubView : AlfaPresentationObjectSubView
    {
        public static string AreaAddContentRepositoryItem = "ca_add_content_view";
        public static string ListControlName = "list_control";
        public static string CboControlName = "cbo_control";
        public static string Instance = "structure_ds_columns_instance";
        public static string POObjectDef = "POObjectDef";
        public static string PM = "_presentation_manager_";
        public static string UserSpecific = "UserSpecific";
        public static string IgnoreRefProperties = "IgnoreRefProperties";
        public static string ObjConfInst = "ObjConfInst";
        public static string ItemsAddedFlag = "ItemsAddedFlag";

        private readonly ContentAreaPresentationHelper _presentationHelper;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="presentationHelper"></param>
        internal ContentAreaAddContentSubView(AlfaView aView, ContentAreaPresentationHelper presentationHelper)
           : base(aView)
        {
            SplitOffViewFilters = false;
            _presentationHelper = presentationHelper;
        }

        /// <summary>
        /// Override to handle View’s visibility   
        /// </summary>
        /// <param name="e"> Presentation event</param>
        public override void OnHide(PresentationEvent e)
        {
            if (view != null)
            {
                view.Dispose();
            }
        }

        /// <summary>
        /// Override to handle View’s Submission   
        /// </summary>
        /// <param name="e"> Presentation event</param>
        /// <param name="pm">Presentation manager</param>
        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
            // The presentation object comes from the view's globals. If it is missing, nothing is
            // rebuilt and no response parts are added.
            AlfaPresentationObject po = this.View.Globals[GlobalVarsObjectKey] as AlfaPresentationObject;
            AlfaControl ctlAux = this.View.FindControlById(e.ButtonId);
            // A submit whose button id resolves to a ComboBox control skips the whole rebuild and
            // adds no response parts.
            if (ctlAux != null && ctlAux.Type == "ComboBox")
                return;

            ResponseModelPart refreshResponse = null;
            try
            {
                ViewHostingLocation viewHostingLocation = ViewHostingLocation.None;
                if (po != null)
                {
                    AlfaView aView = po.View;
                    AlfaObjectView objectView = aView.ObjectViewForContenArea;
                    // The content area is the default location. A view that has an explorer is
                    // hosted in the explorer's right part instead, and that location is what gets
                    // passed to RefreshContentArea.
                    viewHostingLocation = ViewHostingLocation.ContentArea;
                    if (aView.Explorer != null)
                    {
                        viewHostingLocation = ViewHostingLocation.ExplorerRightPart;
                    }

                    //Recreate the tree
                    objectView.View.RecreateObjectView();
                    // After the tree is recreated, the object view is read again from the view
                    // instead of reusing the reference taken before the rebuild.
                    objectView = aView.ObjectViewForContenArea;
                    
                    // Get the flag
                    var itemsAdded = this.view.Globals[ItemsAddedFlag] != null ? true : false;
                    // Removing the flag right after reading it means the next submit starts with
                    // ItemsAdded false unless the flag is stored again.
                    this.view.Globals.Remove(ItemsAddedFlag);

                    // Set to show loading in left tree panel
                    objectView.ItemsAdded = itemsAdded;

                    // Select the first item if exists
                    AlfaButtonArray tab = objectView.TabRoot.MenuItems;                    
                    // Opens the first tab only when at least one tab exists and none is selected.
                    // For example, three tabs with none selected opens tab[0], while an empty list
                    // opens nothing.
                    if(!tab.Where(b => b.Selected == true).Any() && tab.Count > 0)
                    {                        
                        objectView.OpenItem(tab[0].Id);
                    }
                    
                    if (viewHostingLocation != ViewHostingLocation.None)
                    {
                        refreshResponse = _presentationHelper.RefreshContentArea(aView, viewHostingLocation);

                    }
                    else
                    {
                        refreshResponse = null;
                    }
                    if (refreshResponse != null)
                    {
                        e.ResponseParts.Add(refreshResponse);
                        // Toolbar state is added only after a content refresh has produced a
                        // response, and only when the helper returns a model.
                        ConenteAreaToolbarStateModel tView = _presentationHelper.UpdateContentAreaToolbar(aView);
                        if (tView != null)
                        {
                            e.ResponseParts.Add(tView);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at debug level and then rethrown with a bare throw, which
                // keeps the original stack trace.
                LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
                throw;
            }
        }
    }
}
