/*
 * Shows the releases the viewed object belongs to and lets the user attach or detach it.
 * OnGetPresentationData reads ReleaseItem records whose Object is the base object, joined with
 * their EnterpriseRelease and ordered by release start date. OnAddInstance and OnDetachInstance
 * create or delete items through the EnterpriseReleaseManager that OnEnterView stores in erm, so
 * OnEnterView must run first. OnBeforeNavigate leads to the release, and OnGetSelector hides
 * releases in a closed or retired status from the picker.
 */
using AlfaCore;
using QuanoLix;
using System;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Handler for html.ENTRLS_ReleasesForObject view
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class ENTRLS_ObjectReleases :ARTIFACT_CaptureObjects_ViewHandler
    {
        /// <summary>
        /// Null until OnEnterView runs; add and detach both depend on it.
        /// </summary>
        private EnterpriseReleaseManager erm;
        
        /// <summary>
        /// OnEnterView
        /// </summary>
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {                
                erm = new EnterpriseReleaseManager(Cntx);                
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Get Release item Data
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;

                AlfaDataSet dataSet = null;

                
                // Rows are ordered by release start date, so the earliest release comes first.
                AlfaSql sql = new AlfaSql("ReleaseItem", "ReleaseItem.Release,ReleaseItem.Status,EnterpriseRelease.Name,EnterpriseRelease.Status,EnterpriseRelease.StartDate,EnterpriseRelease.EndDate", "EnterpriseRelease.StartDate");
                sql.Where = "(AND ReleaseItem.Object Contains " + anObject.BaseReference.ToSqlString() + " )";
                sql.Join = "INNERJOIN EnterpriseRelease ON ReleaseItem.Release = EnterpriseRelease.RefStr";

                // Only items that the user's mandate mask allows are returned.
                sql.Mandates = Cntx.UserMandateMask;
                dataSet = Cntx.GetDataSet(sql);

                // Column titles are translated and given widths 15, 50, 15, 12 and 12.
                dataSet.Info = new AlfaDataSetInfo();
                dataSet.Info.CreateColInfo(SolTr.Translate("Item Status"), dataSet.GetColIndex("ReleaseItem.Status"), 15);
                dataSet.Info.CreateColInfo(SolTr.Translate("Release Name"), dataSet.GetColIndex("EnterpriseRelease.Name"), 50);
                dataSet.Info.CreateColInfo(SolTr.Translate("Release Status"), dataSet.GetColIndex("EnterpriseRelease.Status"), 15);
                dataSet.Info.CreateColInfo(SolTr.Translate("Release Start"), dataSet.GetColIndex("EnterpriseRelease.StartDate"), 12);
                dataSet.Info.CreateColInfo(SolTr.Translate("Release End"), dataSet.GetColIndex("EnterpriseRelease.EndDate"), 12);
                anObject.DataSet = dataSet;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// OnAddInstance
        /// </summary>
        [AlfaMethod("ViewHandler","OnAddInstance")]
        public void OnAddInstance(AlfaPresentationDataSet anObject,AlfaActionInfo anInfo)
        {
            try
            {
                if (anObject.DataSet != null)
                {
                    // The duplicate check compares the chosen release against the release column,
                    // not against the row reference.
                    if (anObject.DataSet.FindRowByValue("ReleaseItem.Release",anInfo.Reference)!=null)
                    {
                        //Release already added
                        return;
                    }
                }

                // The arguments are the chosen release first and the viewed object second.
                erm.CreateReleaseItem(anInfo.Reference,anObject.BaseReference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// OnDetachInstance
        /// </summary>
        [AlfaMethod("ViewHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationDataSet anObject,AlfaActionInfo anInfo)
        {
            try
            {
                if (anObject.DataSet == null)
                {
                    return;
                }

                // A reference not found among the rows leaves everything unchanged.
                int iRow = anObject.DataSet.Rows.IndexOf(anInfo.Reference);
                if (iRow != -1)
                {
                    // The row's own reference is passed to DeleteReleaseItem, whereas the
                    // objects-per-release handler reads it from a column.
                    AlfaReference iRelId = anObject.DataSet[iRow].Reference;
                    erm.DeleteReleaseItem(iRelId);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// OnBeforeNavigate
        /// </summary>
        [AlfaMethod("ViewHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDataSet anObject,AlfaActionInfo anInfo)
        {
            try
            {
                // Any other action name passes through with its reference untouched.
                if (anInfo.Name == "NavigateToObject")
                {
                    if (anObject.DataSet == null)
                    {
                        return;
                    }

                    int iRow = anObject.DataSet.Rows.IndexOf(anInfo.Reference);
                    if (iRow != -1)
                    {
                        // Navigation goes to the release in the row rather than to the item.
                        AlfaReference oRef = anObject.DataSet.GetReference(iRow,"ReleaseItem.Release");
                        anInfo.Reference = oRef;
                    }                    
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// OnGetSelector
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject,AlfaActionInfo anInfo)
        {
            try
            {
                // Collects the statuses to exclude: the closed status plus each entry of the
                // comma-separated retired set; without a status definition the list stays empty.
                AlfaStrArray statusArr = new AlfaStrArray();
     
                AlfaReleaseStatusDef sd = Cntx.ReleaseStatusManager.GetReleaseStatusDef("EnterpriseRelease");
                if (sd != null)
                {
                    statusArr.Adjoin(sd.ClosedStatus);
                    AlfaStrArray arr = new AlfaStrArray(sd.RetiredStatusSet,',');
                    statusArr.Adjoin(arr);
                }

                // Each status adds a "Status not like" condition. Example: closed status "C" with
                // retired set "R1,R2" gives three conditions wrapped as (AND ...), while a single
                // status is used bare.
                string sWhere = "";
                for (int i = 0; i < statusArr.Count; i++)
                {
                    sWhere += " Status not like '" + AlfaSql.GetSqlString(statusArr[i]) + "' ";
                }

                // With an empty list no class filter is added, and every release stays selectable.
                if (sWhere != "")
                {
                    if (statusArr.Count>1)
                    {
                        sWhere = "(AND " + sWhere + ")";
                    }

                    // The filter applies to the EnterpriseRelease candidates offered in the
                    // selector.
                    anInfo.SelectorInfo.AddClassSql("EnterpriseRelease", sWhere);
                }                
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
