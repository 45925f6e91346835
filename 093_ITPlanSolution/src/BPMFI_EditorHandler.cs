using System;
using System.Drawing;
using QuanoLix;
using ZendeLin;
using AlfaCore;
using ObdaLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    /// <summary>
    /// Editor handler for a process flow item, showing its business process and offering that
    /// process's variants.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class BPMFI_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Set in OnEnterView and used by OnGetControlData, so the variant list depends on
        /// OnEnterView having run first.
        /// </summary>
        AlfaReference procRef = AlfaReference.Empty;
        //---------------------------------------------------------------------
        public BPMFI_EditorHandler()
        {
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// This method will be called when the editor view will show the
        /// business process object.
        /// </summary>
        /// <param name="aView">Interface of the current view</param>
        //---------------------------------------------------------------------
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                procRef = Cntx.GetRefValue(aView.BaseReference, "BProcess");
                if (!procRef.IsEmpty)
                {
                    AlfaControl ctrl = (AlfaControl)aView.FindControl("edtProcess");
                    if (ctrl != null)
                        ctrl.Data = Cntx.ModelSource.GetRefImage(procRef).Image;
                }
            }
            catch (Exception ex)
            {
                //HandleException
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// This method will be called by presentation framework to get data 
        /// object  for the control of the view.
        /// </summary>
        /// <param name="aView">Interface of the view</param>
        /// <param name="aCtrl">Interface of the view control</param>
        //---------------------------------------------------------------------
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetControlData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaSql sql = new AlfaSql("BusinessProcessVariant", "Name", "Name");
                // Only variants of the current process are listed; with an empty process reference
                // the list filters on an empty value.
                sql.Where = string.Format("VariantOf = '{0}'", procRef);
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                AlfaReference varRef = Cntx.GetRefValue(aView.BaseReference, "Variant");
                // The stored variant is preselected so the control shows the current choice.
                if (!varRef.IsEmpty)
                    ds.Select(varRef, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                //HandleException
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        //---------------------------------------------------------------------
    }
}
