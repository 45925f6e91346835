/*
 * Fills two list controls for a view. OnGetStatuses lists the statuses from the comma-separated
 * StatusSet of the "Assignment" release status definition, translates them, and preselects the
 * statuses stored as a comma-separated string in the context's Statuses field. OnGetQueries lists
 * the ALFA_REPORT rows referenced by the base object's Queries, ordered by NAME, and preselects
 * the context's Query.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class CONF_M_CON_ViewHandler : AlfaExecutable
    {
        public CONF_M_CON_ViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetStatuses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // With no definition, the control's data set is left as it was.
                AlfaReleaseStatusDef statusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef("Assignment");
                if (statusDef != null)
                {
                    AlfaStrArray strArrayStatuses = new AlfaStrArray(statusDef.StatusSet,',');
                    AlfaDataSet ds = Cntx.CreateStringDataSet(strArrayStatuses, true, false, false);
                    CommonUtil.TranslateMMDataSet(ds);

                    // The stored selection is split on commas; for example, "A,B" gives two
                    // entries, and each is passed to Select.
                    strArrayStatuses = new AlfaStrArray((string)Cntx.GetStrValue(aView.ContextReference, "Statuses", false), ',');
                    for (int i = 0; i < strArrayStatuses.Count; i++)
                        ds.Select((string)strArrayStatuses[i], true);

                    aCtrl.DataSet = ds;
                }
            }
            catch (Exception exc)
            {
                // Failures are reported on the view's error state.
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetQueries(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaRefArray refArray = Cntx.GetRefArrayValue(aView.BaseReference, "Queries");
                // With no referenced queries, no data set is assigned.
                if (refArray.Count > 0)
                {
                    // Builds a query on ALFA_REPORT from the referenced rows, with NAME selected
                    // and used for sorting.
                    AlfaSelectSql sql = new AlfaSelectSql("ALFA_REPORT", refArray, "NAME", "NAME");
                    AlfaDataSet ds = Cntx.GetDataSet(sql);
                    AlfaReference reportRef = Cntx.GetRefValue(aView.ContextReference, "Query");
                    // An empty Query reference selects no row.
                    if (!reportRef.IsEmpty)
                        ds.Select(reportRef, true);
                    aCtrl.DataSet = ds;
                }
                

            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

    }
}
