/*
 * Shows the business services whose Provider contains the view's base object, together with their
 * cost coverage. On a confirmed exit it checks that the coverage values add up to no more than 100
 * before saving the edited ones. OnGetDataSet queries the data and labels the two columns.
 * OnExitView reads the edited rows back from the FunctionTable control, validates the total, then
 * writes only the values that differ from the stored ones. Failures in either method are put on
 * the ErrorState of the view or presentation object instead of being thrown.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;


namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class BSVC_CostCoverageEditorHandler : AlfaExecutable
    {
        public BSVC_CostCoverageEditorHandler() { }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {

        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaSql sql = new AlfaSql("BusinessService", "Name,CostCoverage", "Name");
                // With a null BaseReference the ?. operator yields null, which concatenates as an
                // empty string, so the filter becomes Provider Contains ''.
                sql.Where = "Provider Contains '" + anObject.BaseReference?.ToString() + "'";
                AlfaDataSet ds = Cntx.GetDataSet(sql);

                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Function"), 0, 80, true);
                ds.Info.CreateColInfo(SolTr.Translate("Cost Coverage %"), 1, 20, false);
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                if (!bRes)
                {
                    return;
                }

                AlfaControl dataTableCtrl = aView.FindControl("FunctionTable") as AlfaControl;
                if (dataTableCtrl == null)
                {
                    return;
                }

                AlfaDataSet ds = ((AlfaPresentationDataSet)dataTableCtrl.PresentationObject).DataSet;
                double sum = 0;

                for (int i = 0; i < ds.Count; ++i)
                {
                    double value = ds.GetReal(i, "CostCoverage");
                    // Rows whose GetReal returns double.MinValue add nothing to the sum.
                    if (value != double.MinValue)
                    {
                        sum += value;
                    }
                }

                double epsilon = 0.0001;
                double diff = sum - 100;

                // The tolerance lets rounding pass: a sum of 100.00005 gives diff 0.00005 and is
                // accepted, while 100.5 gives diff 0.5 and throws.
                if (diff > 0 && diff > epsilon)
                {
                    // The exception is caught below, so no value is written when the total is too
                    // high.
                    throw new AlfaSolutionException(
                        SolTr.Translate("The sum of the cost coverage across all business services must be less than or equal to 100%.") +
                        "\r\n(" + string.Format(SolTr.Translate("Current Sum: {0}"), sum.ToString("F4")) + ")");
                }

                for (int i = 0; i < ds.Count; ++i)
                {
                    AlfaReference currentRef = ds[i].Reference;
                    double costValue = Cntx.GetRealValue(currentRef, "CostCoverage");
                    double newValue = ds.GetReal(i, "CostCoverage");
                    // Only rows whose edited value differs from the stored one are fetched for
                    // update and written.
                    if (costValue != newValue)
                    {
                        Cntx.GetInstanceForUpdate(currentRef);
                        Cntx.PutValue(currentRef, "CostCoverage", newValue);
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
