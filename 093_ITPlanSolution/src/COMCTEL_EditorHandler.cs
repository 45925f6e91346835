/*
 * Handles a view's events: its enter, exit and status handlers do nothing. The months and years
 * handlers each read a date-time value of the base object from the property named in the control's
 * Parameters. If that read throws, the exception is put into the view's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class COMCTEL_EditorHandler : AlfaExecutable
    {

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetMonths(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                Cntx.GetDateTimeValue(aView.BaseReference, aCtrl.Parameters);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetYears(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                Cntx.GetDateTimeValue(aView.BaseReference, aCtrl.Parameters);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        private void OnGetStatusControlData(IAlfaView aView, IAlfaControl aCtrl)
        {
        }
        

        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {

        }

    }
}
