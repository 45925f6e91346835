/*
 * Fills a control with translated captions of the classes named in the view's comma-separated
 * Parameters string, preceded by a row inserted at index 0. The class stored as ClassName in the
 * view's context is selected. Because the method is virtual, a derived handler can override it to
 * supply a different class list.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class SearchClassViewHandler : AlfaExecutable
    {
        public SearchClassViewHandler() { }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetClasses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray appClasses = new AlfaStrArray(aView.Parameters, ',');
                AlfaDataSet ds = CommonUtil.CreateClassTrCaptionsDataSet(Cntx, appClasses);
                ds.InsertRow(0);
                string currentClass = Cntx.GetStrValue(aView.ContextReference, "ClassName");
                ds.Select(currentClass, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
