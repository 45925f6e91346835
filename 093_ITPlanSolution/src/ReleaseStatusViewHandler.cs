/*
 * Fills status combos with the release statuses of a class. Each handler reads a class name from
 * the control's Parameters, collects the statuses defined for that class or for each of its
 * stereotypes, passes the list through CommonUtil.TranslateMMDataSet and reselects what the view
 * context stores. OnGetStatusSet serves a single choice stored under "Status" and puts a blank
 * entry first. OnGetStatusesMultiSet serves several choices stored under "StatusSet" and has no
 * blank entry. The two share no state, so they can be called in any order.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{    
    /// <summary>
    /// Fills single-select and multi-select combos with the release statuses of the class named in
    /// the control's parameters.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class ReleaseStatusViewHandler : AlfaExecutable
    {
        public ReleaseStatusViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetStatusSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string cn = aCtrl.Parameters as string;
                AlfaClass aClass = Cntx.FindClassByName(cn);
                // A missing class ends the method early and leaves the control's current data set
                // untouched. The same happens below when a class without stereotypes has no status
                // definition.
                if (aClass == null)
                    return;

                AlfaStrArray ss = new AlfaStrArray();
                // For classes with stereotypes, the statuses of every stereotype definition
                // ("Class:Stereotype") are merged without duplicates. The plain class definition
                // is not read in that case.
                if (aClass.Stereotypes.Count > 0)
                {		
                    for (int i = 0; i < aClass.Stereotypes.Count; i++)
                    {
                        // The definition is looked up under "Class:Stereotype", so class "Server"
                        // with stereotype "Linux" uses "Server:Linux". A stereotype without a
                        // definition is skipped. If none has one, the combo gets only the blank
                        // entry.
                        AlfaReleaseStatusDef rsd = Cntx.ReleaseStatusManager.GetReleaseStatusDef(cn + ":" + aClass.Stereotypes[i].Name) as AlfaReleaseStatusDef;
                        if (rsd != null)
                            ss.Adjoin(new AlfaStrArray(rsd.StatusSet, ','));
                    }
                }
                else
                {
                    AlfaReleaseStatusDef	rsd = Cntx.ReleaseStatusManager.GetReleaseStatusDef(cn);
                    if (rsd == null)
                        return;

                    // StatusSet is a comma-separated list, so "Draft,Approved" gives two entries.
                    ss = new AlfaStrArray(rsd.StatusSet, ',');
                }

                // A leading empty entry lets the single-select combo show no status.
                ss.Insert(0, "");
                AlfaDataSet ds = Cntx.CreateStringDataSet(ss, false, false, false);
                CommonUtil.TranslateMMDataSet(ds);
								
                String preselectedStatus = Cntx.GetStrValue(aView.ContextReference, "Status", false);
                // The status stored under "Status" is reselected, so the choice survives a
                // refresh.
                ds.Select(preselectedStatus, true);

                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                // Failures are recorded on the view's error state instead of being thrown.
                aView.ErrorState.Set(ex, AppError.Exception);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetStatusesMultiSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string cn = aCtrl.Parameters as string;
                AlfaClass aClass = Cntx.FindClassByName(cn);
                if (aClass == null)
                    return;

                AlfaStrArray ss = new AlfaStrArray();
                // The statuses are collected the same way as in the single-select handler. Here a
                // class whose stereotypes have no definitions leaves the combo with no rows at
                // all.
                if (aClass.Stereotypes.Count > 0)
                {
                    for (int i = 0; i < aClass.Stereotypes.Count; i++)
                    {
                        AlfaReleaseStatusDef rsd = Cntx.ReleaseStatusManager.GetReleaseStatusDef(cn + ":" + aClass.Stereotypes[i].Name) as AlfaReleaseStatusDef;
                        if (rsd != null)
                            ss.Adjoin(new AlfaStrArray(rsd.StatusSet, ','));
                    }
                }
                else
                {
                    AlfaReleaseStatusDef rsd = Cntx.ReleaseStatusManager.GetReleaseStatusDef(cn);
                    if (rsd == null)
                        return;

                    ss = new AlfaStrArray(rsd.StatusSet, ',');
                }

                AlfaDataSet ds = Cntx.CreateStringDataSet(ss, false, false, false);
                CommonUtil.TranslateMMDataSet(ds);

                String preselectedStatus = Cntx.GetStrValue(aView.ContextReference, "StatusSet", false);
                // An empty stored value leaves every status unselected.
                if (ds != null && preselectedStatus != "")
                {
                    AlfaStrArray psst = new AlfaStrArray();
                    // The stored "StatusSet" text is split into statuses, and every match is
                    // selected.
                    psst.SetFromText(preselectedStatus);

                    for (int i = 0; i < psst.Count; i++)
                        ds.Select(psst[i], true);
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Exception);
            }
        }
    }
}
