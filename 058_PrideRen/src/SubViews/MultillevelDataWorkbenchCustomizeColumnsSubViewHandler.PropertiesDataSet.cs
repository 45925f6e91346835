using QuanoLix;
using AlfaCore;
using PrideRen.DataWorkbench;

namespace PrideRen.SubViews
{
    internal partial class MultillevelDataWorkbenchCustomizeColumnsSubViewHandler
    {
        /// <summary>
        /// The properties list of one class: visible columns first and switched on, then the other
        /// available columns of the class switched off; built as the PresObjButtonOpSubviews
        /// handler of the same name builds it.
        /// </summary>
        private AlfaDataSet CreatePropertiesDataSet(AlfaQueryPropArray visibleColumns, string className)
        {
            var ownerWorkbench = (AlfaDataWorkbench)((AlfaPresentationDef)_multilevelDsPo.View.ViewDef).OwnerTag;
            return PresObjButtonOpSubviews.MultillevelDataWorkbenchCustomizeColumnsSubViewHandler.CreatePropertiesDataSet(Cntx.ModelSource, ownerWorkbench, visibleColumns, className);
        }
    }
}
