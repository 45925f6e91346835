/*
 * Edits the exchange rates of a currency through a CurrencyManager. OnEnterView creates the
 * manager, builds the rate data set for the view's base record and turns off the view's unique key
 * check. The presentation hook shows that same data set, and a confirmed exit hands it back to the
 * manager to store the rates. Both fields are set only in OnEnterView, so it must run first.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class CUR_ExchangeRate_EditorHandler : AlfaExecutable
    {
        private CurrencyManager curMngr;  
        private AlfaDataSet ds;

        public CUR_ExchangeRate_EditorHandler()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                curMngr = new CurrencyManager(Cntx);
                AlfaReference rRef = aView.BaseReference;
                ds = curMngr.CreateExchangeRateDataSet(rRef);
                aView.CheckUniqueKey = false;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes) return;
            try
            {
                // If OnEnterView failed, curMngr is still null here, and the resulting exception
                // is reported through the error state like any other.
                curMngr.UpdateCurrencyExchangeRates(ds);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
