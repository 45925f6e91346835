/*
 * A settings subview that passes its view, master presentation object and view-model factory
 * straight to GenericSettingsSubview. It also holds static string keys for the view name, the list
 * control and the view globals, plus a flag for the structure button.
 */
using QuanoLix;

namespace PrideRen.SubViews.PresObjButtonOpSubviews
{
    public class DataSetCustomizeColumnsSubView : GenericSettingsSubview
    {
    
        public DataSetCustomizeColumnsSubView(AlfaView aView, AlfaPresentationObject masterPresentationObject, PrideRen.Infrastructure.IViewModelFactory viewModelFactory)
            : base(aView, masterPresentationObject, viewModelFactory) { }


        /// <summary>
        /// These fields are static and not readonly, so all instances share them and any code can
        /// reassign them.
        /// </summary>
        public static string CustomizeDataSetColumns = "customize_ds_columns_view";
        public static string ListControlName = "list_control";
        public static string Instance = "structure_ds_columns_instance";
        public static string POObjectDef = "POObjectDef";
        public static string UserSpecific = "UserSpecific";
        public static string IgnoreRefProperties = "IgnoreRefProperties";
        public static string ObjConfInst = "ObjConfInst";
        public static bool ShowStructureButton = true;



    }
}
