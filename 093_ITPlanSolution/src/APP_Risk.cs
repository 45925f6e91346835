/*
 * Serves a view that lists the current user's applications and, on the EditRisk action, makes sure
 * an AppRisk record exists for the chosen application before a wizard opens. OnGetDataSet fills
 * the presentation with Application rows whose ResponsibleUser holds the current user's reference.
 * OnExecuteAction then receives the reference of one of those rows in its action info.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class APP_Risk : AlfaExecutable
    {
        public APP_Risk() { }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {

        }

        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnChangeBaseRef(IAlfaView aView, IAlfaControl aCtrl)
        {
            
        }

        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnSave(IAlfaView aView, IAlfaControl aCtrl)
        {

        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaSql sql = new AlfaSql("Application", "Name,Version,StartDate,EndDate", "Name,Version");
                sql.Where = "ResponsibleUser CONTAINS '" + Cntx.GetCurrentUser().Reference + "'";
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                // A failed query is recorded in the presentation's error state instead of
                // propagating, so the view shows the error and no data set is assigned.
                anObject.ErrorState.Set(ex, AppError.Error);
            }

        }

        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Other action names pass through untouched. A new AppRisk is created only when
                // none is found whose Owner holds this reference, so repeated clicks reuse the
                // existing record.
                if (anInfo.Name == "EditRisk")
                {
                    AlfaSql sql = new AlfaSql("AppRisk", "");
                    sql.Where = "Owner CONTAINS '" + anInfo.Reference + "'";
                    AlfaDataSet ds = Cntx.GetDataSet(sql);
                    if (AlfaDataSet.IsNullOrEmpty(ds))
                    {
                        // trOK stays false if CreateInstance or PutValue throws, so the finally
                        // block ends the transaction with false and the exception reaches the
                        // outer catch.
                        Cntx.StartTransaction();
                        bool trOK = false;
                        try
                        {
                            AlfaInstance instAR = Cntx.CreateInstance("AppRisk");
                            instAR.PutValue("Owner", anInfo.Reference);
                            trOK = true;
                        }
                        finally
                        {
                            Cntx.EndTransaction(trOK);
                        }
                    }
                    // This is reached both when the record was just created and when it already
                    // existed, so the wizard opens in either case.
                    anInfo.NextOperation = ButtonOperation.StartWizard;
                    anInfo.View = "Wizard:APP_Risk_Wizard";
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
