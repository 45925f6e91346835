/*
 * A sub view for customizing dataset columns that holds shared key strings and, after a submit,
 * refreshes the presentation object stored in its view globals. OnAfterSubmitView and
 * ContentArealItemToUpdateOnSubmit both read that object; when it is absent, they add nothing or
 * return null.
 */
using System.Diagnostics.CodeAnalysis;
using QuanoLix;
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen
{
    public class DataSetCustomizeColumnsSubView:AlfaPresentationObjectSubView
    {
        public static string CustomizeDataSetColumns = "customize_ds_columns_view";
        public static string ListControlName = "list_control";
        public static string Instance = "structure_ds_columns_instance";
        public static string POObjectDef = "POObjectDef";
        public static string UserSpecific = "UserSpecific";
        public static string IgnoreRefProperties = "IgnoreRefProperties";
        public static string ObjConfInst = "ObjConfInst";
        public static bool ShowStructureButton = true;

        public DataSetCustomizeColumnsSubView(AlfaView aView) : base(aView)
        {
            SplitOffViewFilters = false;
        }

        public override void OnHide(PresentationEvent e)
        {
            // Disposes the wrapped view when the sub view is hidden, if one is set.
            if (view!=null)  
                view.Dispose(); 
        }


        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
            AlfaPresentationObject po = View.Globals[AlfaPresentationObjectSubView.GlobalVarsObjectKey] as AlfaPresentationObject;
            if (po != null)
            {
                // The view model factory rebuilds the presentation object's control, and its
                // output is added to the submit response.
                var helper = pm.BriritorServicesProvider.GetRequiredService<IViewModelFactory>();

                var part = helper.UpdateControls(po.Control);
                e.ResponseParts.Add(part);
            }
        }
        

        
        /// <summary>
        /// Returns the stored presentation object's view as the item to update on submit, or null
        /// when none is stored.
        /// </summary>
        public override AlfaView? ContentArealItemToUpdateOnSubmit()
        {
            AlfaPresentationObject? po = View.Globals[AlfaPresentationObjectSubView.GlobalVarsObjectKey] as AlfaPresentationObject;
            if (po != null)
            {
                return po.View;
            }
            return null;
        }
    }

}
