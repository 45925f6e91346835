/*
 * Fills a checked-list control with every ReleaseItem status, translated. It preselects the
 * statuses stored under "ItemStatuses" in the view context and writes back the list of rows
 * actually selected. OnEnterView does nothing.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    /// <summary>
    /// Handler for html.ProjectDependencyMap
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class ENTRLS_ProjectDependencyMap_ViewHandler : AlfaExecutable
    {
        /// <summary>
        /// OnEnterView
        /// </summary>
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }

        /// <summary>
        /// OnGetControlData
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetStatusSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string sClass = "ReleaseItem";
                AlfaStrArray arr = Cntx.ReleaseStatusManager.GetObjectAllStatuses(sClass);
                AlfaDataSet dsStatuses = Cntx.CreateStringDataSet(arr,false,false,false);
                CommonUtil.TranslateMMDataSet(dsStatuses);
                string sStatuses = Cntx.GetStrValue(aView.ContextReference, "ItemStatuses",false);                                
                AlfaStrArray strArr = new AlfaStrArray();
                strArr.SetFromText(sStatuses);
                for (int i=0;i < strArr.Count;i++)
                {
                    // A stored status that no longer matches a row selects nothing, so it drops
                    // out when the selection is written back.
                    dsStatuses.Select(strArr[i],true);
                }
                arr = new AlfaStrArray();
                for (int i = 0; i < dsStatuses.Count; i++)
                {
                    if (dsStatuses[i].IsSelected)
                    {
                        arr.Add(dsStatuses[i].GetString(0,true));
                    }                    
                }                
                // Keeps the stored text in step with the checked rows for the next call.
                Cntx.PutValue(aView.ContextReference, "ItemStatuses", arr.ToText()); 

                aCtrl.DataSet = dsStatuses;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }
    }
}
