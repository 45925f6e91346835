/*
 * After the view is submitted, rebuilds the content area of a master presentation object and sends
 * the refreshed parts back in the response. The static strings are control names and
 * global-variable keys. ItemsAddedFlag is read and cleared here. OnAfterSubmitView ignores
 * postbacks raised by a combo box. For any other submit it recreates the master's content-area
 * object view and moves the items-added flag onto that view. It makes sure a tab is selected, then
 * adds a content-area refresh part and, when one exists, a toolbar state part to the event's
 * response.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.ContentArea;
using MibeNor.Model.Request;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrideRen.SubViews.PresObjButtonOpSubviews
{
    public class ContentAreaAddContentSubView : SubView
    {
        //
        // Atributos relacionados con la construcción del listado de contenidos
        //

        // Vista para añadir contenido a un area de contenidos
        public static string AreaAddContentRepositoryItem = "ca_add_content_view";
        // Nombre del control listado de contenidos
        public static string ListControlName = "list_control";
        // Nombre del control combo que contiene los criterios de filtrado del listado de contenidos
        public static string CboControlName = "cbo_control";
        public static string Instance = "structure_ds_columns_instance";
        public static string POObjectDef = "POObjectDef";
        public static string PM = "_presentation_manager_";
        public static string UserSpecific = "UserSpecific";
        public static string IgnoreRefProperties = "IgnoreRefProperties";
        public static string ObjConfInst = "ObjConfInst";
        /// <summary>
        /// Key in the view globals whose presence, with any non-null value, marks that items were
        /// added. OnAfterSubmitView reads it and then removes it.
        /// </summary>
        public static string ItemsAddedFlag = "ItemsAddedFlag";
        private readonly ContentAreaPresentationHelper _presentationHelper;
        /// <summary>
        /// With a null master, OnAfterSubmitView adds nothing to the response.
        /// </summary>
        private readonly AlfaPresentationObject _masterPresentationObject;
        public override bool SplitOffViewFilters { get; protected set; }
        public override bool StackedViewLayout { get; protected set; }

        /// <summary>
        /// Constructor de la clase 
        /// </summary>
        /// <param name="aView"></param>
        internal ContentAreaAddContentSubView(AlfaView aView, AlfaPresentationObject masterPresentationObject, ContentAreaPresentationHelper presentationHelper)
            : base(aView)
        {
            SplitOffViewFilters = false;
            _presentationHelper = presentationHelper;
            _masterPresentationObject = masterPresentationObject;
        }

        /// <summary>
        /// Tras el submit de la vista regenera el area de contenidos del objeto de presentación maestro
        /// y añade a la respuesta su refresco y el estado de su barra de herramientas.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="pm"></param>
        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
            // The sender is looked up by the event's ButtonId. A ComboBox postback returns early
            // without rebuilding anything. An id that matches no control falls through and is
            // handled like a button submit.
            AlfaControl selected = View.FindControlById(e.ButtonId);
            if (selected != null && selected.Type == "ComboBox")
                return;

            ResponseModelPart rmp = null;
            try
            {
                ViewHostingLocation hostinglocation = default(ViewHostingLocation);
                if (_masterPresentationObject != null)
                {
                    AlfaView masterPresentationView = _masterPresentationObject.View;
                    AlfaObjectView objVwMaster = masterPresentationView.ObjectViewForContenArea;
                    // The hosting location defaults to the content area and switches to the
                    // explorer's right part when the master view has an Explorer. The refresh call
                    // receives that location.
                    hostinglocation = ViewHostingLocation.ContentArea;
                    if (masterPresentationView.Explorer != null)
                        hostinglocation = ViewHostingLocation.ExplorerRightPart;
                    // The property is read again after RecreateObjectView, so every later step
                    // works on the object view as it stands after the rebuild.
                    objVwMaster.View.RecreateObjectView();
                    objVwMaster = masterPresentationView.ObjectViewForContenArea;
                    // The flag is consumed here and removed at once, so the next submit starts
                    // with ItemsAdded false unless the flag is set again.
                    var itemsAdded = view.Globals[ItemsAddedFlag] != null;
                    view.Globals.Remove(ItemsAddedFlag);
                    objVwMaster.ItemsAdded = itemsAdded;

                    AlfaButtonArray btnArray = objVwMaster.TabRoot.MenuItems;
                    // The first tab is opened only when tabs exist and none is selected. An empty
                    // menu leaves the view unchanged.
                    if (!btnArray.Where(b => b.Selected).Any() && btnArray.Count > 0)
                    {
                        // Seleccionamos el primero
                        objVwMaster.OpenItem(btnArray[0].Id);
                    }

                    if (hostinglocation == ViewHostingLocation.None)
                    {
                        rmp = null;
                    }
                    else
                    {
                        rmp = _presentationHelper.RefreshContentArea(masterPresentationView, hostinglocation);
                    }
                    // The toolbar state goes into the response only after a refresh part was
                    // produced, and it is skipped when the helper returns null.
                    if (rmp != null)
                    {
                        e.ResponseParts.Add(rmp);
                        ConenteAreaToolbarStateModel toolbarmodel = _presentationHelper.UpdateContentAreaToolbar(masterPresentationView, true);
                        if (toolbarmodel != null)
                            e.ResponseParts.Add(toolbarmodel);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged at debug level and rethrown with a bare throw, which
                // keeps the original stack trace for the caller.
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                throw;
            }
        }
    }
}
