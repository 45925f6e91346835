using System;

using QuanoLix;
using AlfaCore;

using PrideRen;

namespace ITPlanSolution
{
   [AlfaClass("EditorHandler")]
   public class APP_UpgradeEditorHandler: AlfaExecutable
   { 
        /// <summary>
        /// Set only when the application names a variant parent; stays null otherwise, and the
        /// template control is then left unfilled.
        /// </summary>
        private AlfaInstance parentInst;
        private AlfaInstance appInst;
        private AlfaDataSet dsIF;
        private AlfaDataSet dsBS;

        public APP_UpgradeEditorHandler()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView( IAlfaView aView)
        {
            try
            {
                appInst = Cntx.GetInstance(aView.BaseReference);
                AlfaReference from = Cntx.GetRefValue(appInst, "VariantOf");
                if (!from.IsEmpty)
                   parentInst = Cntx.GetInstance(from);
                AlfaRefArray arefArr = new AlfaRefArray(appInst.Reference);
                // Getting Information Flow objects connected to the application object
                dsIF = ApplicationManager.GetConnectionsDataSet(Cntx, arefArr);
                // Columns are removed from the last index down so that removing one does not shift
                // the indexes still to be visited.
                for ( int i = dsIF.Columns.Count - 1; i >= 0; --i )
                {
                    if (dsIF.Columns[i] != "Name" && dsIF.Columns[i] != "ObjectState")
                      dsIF.RemoveColumn(i);
                }
                // Column info is rebuilt after trimming, so its indexes refer to the two remaining
                // columns, Name at 70 and Object State at 30.
                dsIF.Info = new AlfaDataSetInfo();
                dsIF.Info.CreateColInfo( SolTr.Translate("Name"), dsIF.Columns.IndexOf("Name"), 70, true);
                dsIF.Info.CreateColInfo( SolTr.Translate("Object State"), dsIF.Columns.IndexOf("ObjectState"), 30, true);
                // Getting Business Support objects in Connected with the App object
                dsBS = BusinessSupportManager.GetObjectBusinessSupportDataSet(Cntx, aView.BaseReference);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetTemplate(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (parentInst == null)
                    return;
                string data = Cntx.GetInstanceImage(parentInst, "ID,Name,Version", " ");
                aCtrl.Data = data;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetInformationFlows(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Getting column of Information flows according to archi-application. 
                int columnIndex = dsIF.Columns.IndexOf( "ObjectState");
                AlfaDataSetColInfo info = dsIF.Info.GetColInfo(columnIndex);
                if (info == null)
                    return;
                // Getting Object state values.
                AlfaStrArray ssNames = ObjectStateManager.GetStateNames(Cntx);
                string appObjectState = Cntx.GetStrValue(appInst, "ObjectState");
                string activeStateName = ObjectStateManager.GetActiveStateName(Cntx);
                string retirenedStateName = ObjectStateManager.GetRetiredStateName(Cntx);
                string planStateName = ObjectStateManager.GetPlanStateName(Cntx);
                // A retired application forces every linked flow to retired and locks the column;
                // each altered row is flagged Changed so OnExitView writes it back.
                if (appObjectState == retirenedStateName)
                {  // if the object state is "Retirend", the Object State status switches to "Retirend", 
                   // which is read-only state.
                    info.ReadOnly = true;
                    // No choice list is offered while the column is read-only.
                    info.Range = null;
                    for (int i = 0; i < dsIF.Count; ++i)
                    {   // if Object States are not "Retired", these are changed to "Retired" state.  
                        if (dsIF.GetString(i, "ObjectState") != retirenedStateName)
                        {
                            dsIF.SetValue(i, "ObjectState", retirenedStateName);
                            dsIF[i].Changed = true;
                        }
                    }
                    anObject.DataSet = dsIF;
                    return;
                }
                else 
                {   // if the object state is "Plan", Object State list consists of states except 
                    // "Active" state, "Plan" and "Retirend" state.
                    if (appObjectState == planStateName)
                    {
                        info.ReadOnly = false;
                        ssNames.Remove(activeStateName);
                        info.Range = Cntx.CreateStringDataSet(ssNames, false, false);
                        for (int i = 0; i < dsIF.Count; ++i)
                        {   // if Object States is "Active", these are changed to "Plan" state.  
                            if (dsIF.GetString(i,"ObjectState") == activeStateName)
                            {
                                dsIF.SetValue(i, "ObjectState", planStateName);
                                dsIF[i].Changed = true;
                            }
                        }
                        anObject.DataSet = dsIF;
                        return;
                    }
                }
                // Otherwise.
                info.ReadOnly = false;
                info.Range = Cntx.CreateStringDataSet( ssNames, false, false);
                anObject.DataSet = dsIF;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
                anObject.CaptionBarString = ex.Message;
            }
        }
        /// <summary>
        /// Same rules as OnGetInformationFlows, applied to the business support rows.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetBusinessSupport( AlfaPresentationDataSet anObject)
        {
            try
            { // Getting column of Business Support according to archi-application. 
                int columnIndex = dsBS.Columns.IndexOf( "ObjectState");
                AlfaDataSetColInfo info = dsBS.Info.GetColInfo(columnIndex);
                // Without column info for ObjectState the grid is left without a data set.
                if (info == null)
                    return;
                // Getting Object state values of Business Support.
                AlfaStrArray ssNames =  ObjectStateManager.GetStateNames(Cntx);
                string appObjectState = Cntx.GetStrValue(appInst, "ObjectState");
                string activeStateName = ObjectStateManager.GetActiveStateName(Cntx);
                string retirenedStateName = ObjectStateManager.GetRetiredStateName(Cntx);
                string planStateName = ObjectStateManager.GetPlanStateName(Cntx);
                if (appObjectState == retirenedStateName)
                {   // if the object state is "Retirend", the Object State status switches to "Retirend", 
                    // which is read-only state.
                    info.ReadOnly = true;
                    info.Range = null;
                    for (int i = 0; i < dsBS.Count; ++i)
                    {   // if Object States are not "Retired", these are changed to "Retired" state.  
                        if (dsBS.GetString(i, "ObjectState") != retirenedStateName)
                        {
                            dsBS.SetValue(i, "ObjectState", retirenedStateName);
                            dsBS[i].Changed = true;
                        }
                    }
                    anObject.DataSet = dsBS;
                    return;
                }
                else
                {  // if the object state is "Plan", Object State list consists of states except 
                   // "Active" state, "Plan" and "Retirend" state.
                    if (appObjectState == planStateName)
                    {
                        ssNames.Remove(activeStateName);
                        info.ReadOnly = false;
                        info.Range = Cntx.CreateStringDataSet(ssNames, false, false);
                        for (int i = 0; i < dsBS.Count; ++i)
                        {  // if Object States is "Active", these are changed to "Plan" state. 
                            if (dsBS.GetString(i, "ObjectState") == activeStateName)
                            {
                                dsBS.SetValue(i, "ObjectState", planStateName);
                                dsBS[i].Changed = true;
                            }
                        }
                        anObject.DataSet = dsBS;
                        return;
                    }
                }
                info.ReadOnly = false;
                info.Range = Cntx.CreateStringDataSet( ssNames, false, false);
                anObject.DataSet = dsBS;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
                anObject.CaptionBarString = ex.Message;
            }
        }
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // Nothing is written when the view is left without confirmation; the edits made in the
            // grids are then dropped.
            if (!bRes)
                return;
            try
            { // Reflect changed Object state values of connected Information Flows.
                for (int i = 0; i < dsIF.Count; ++i)
                {
                    // Only rows flagged Changed are saved, whether the flag came from the forced
                    // state changes or from user edits.
                    if (dsIF[i].Changed)
                    {
                        AlfaInstance inst = Cntx.GetInstanceForUpdate(dsIF[i].Reference);
                        // A row whose object cannot be opened for update is skipped silently.
                        if (inst != null)
                            Cntx.PutValue(inst, "ObjectState", dsIF.GetString(i, "ObjectState"));
                    }
                }
                // Reflect changed Object state values of Business Support.
                for (int i = 0; i < dsBS.Count; ++i)
                {
                    if (dsBS[i].Changed)
                    {
                        AlfaInstance inst = Cntx.GetInstanceForUpdate(dsBS[i].Reference);
                        if (inst != null)
                            Cntx.PutValue(inst, "ObjectState", dsBS.GetString(i, "ObjectState"));
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }
   }
}
