/*
 * Edits the settings of an object-map filter: checked lists for object, plan and release statuses,
 * an implemented-status list, and three OR/AND operator pickers. The OnGetControlData methods fill
 * these controls from the stored values; the object and plan status lists are only cleared. On a
 * confirmed exit, the selections are read back from the named controls, turned into
 * comma-separated strings and an int, and written to the base instance inside one transaction.
 * That transaction is committed only if every write succeeds.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{	
	[AlfaClass("EditorHandler")]
	public class ObjectMapFilterEditorHandler : GeneralEditorHandler
	{
		public ObjectMapFilterEditorHandler() { }

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{

		}

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetObjectStatusData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                aCtrl.ClearData();
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetPlanStatusData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                aCtrl.ClearData();
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetReleaseStatusData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                aCtrl.ClearData();

                // Release statuses come from the "ITPlan" release status definition; if there is
                // none, the list stays empty.
                AlfaReleaseStatusDef def = Cntx.ReleaseStatusManager.GetReleaseStatusDef("ITPlan");

                if (def == null) { return; }

                AlfaStrArray statusSet = new AlfaStrArray(def.StatusSet, ',');

                aCtrl.DataSet = Cntx.CreateStringDataSet(statusSet, false, false, false);
                // Pre-selects the statuses already stored in ReleaseStatuses.
                CheckSelectedItems(aCtrl.DataSet, aView.BaseReference, "ReleaseStatuses");
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetImplementedStatusData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                aCtrl.ClearData();

                // The choices come from the control definition's Range. A stored 0 selects the
                // second item, a stored 1 selects the first item, and any other value selects
                // nothing. This mirrors GetImplementedStatus.
                AlfaStrArray statusSet = new AlfaStrArray(aCtrl.ControlDef.Range, ',');

                aCtrl.DataSet = Cntx.CreateStringDataSet(statusSet, false, false, false);
                int implemetedStatus = Cntx.GetIntValue(aView.BaseReference, "ImplementStatus");
                if (implemetedStatus == 0)
                    aCtrl.DataSet.Select(1, true);
                else if (implemetedStatus == 1)
                {
                    aCtrl.DataSet.Select(0, true);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetOperation(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                aCtrl.ClearData();
                AlfaReference aRef = aView.BaseReference;
                // Stored operators are read as a comma-separated list, and operationN takes the
                // Nth entry. A missing or unknown entry falls back to index 0, which is "OR". Data
                // is also set to the chosen text so that GetOperationsStr can read it on exit.
                AlfaStrArray strArr = new AlfaStrArray(Cntx.GetStrValue(aRef, "Operations"), ',');
                AlfaStrArray sarr = new AlfaStrArray("OR,AND", ',');
                aCtrl.DataSet = Cntx.CreateStringDataSet(sarr, false, false, false);
                int index = 0;
                if (aCtrl.Name == "operation1")
                {
                    if (strArr.Count >= 1)
                    {
                        index = sarr.IndexOf(strArr[0]);
                        if (index == -1)
                            index = 0;
                    }
                    aCtrl.DataSet.Select(index, true);
                    aCtrl.Data = sarr[index];
                }
                else if (aCtrl.Name == "operation2")
                {
                    if (strArr.Count >= 2)
                    {
                        index = sarr.IndexOf(strArr[1]);
                        if (index == -1)
                            index = 0;
                    }

                    aCtrl.DataSet.Select(index, true);
                    aCtrl.Data = sarr[index];
                }
                else if (aCtrl.Name == "operation3")
                {
                    if (strArr.Count >= 3)
                    {
                        index = sarr.IndexOf(strArr[2]);
                        if (index == -1)
                            index = 0;
                    }
                    aCtrl.DataSet.Select(index, true);
                    aCtrl.Data = sarr[index];
                }

            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Selects each row whose Name exactly matches an entry in the comma-separated stored
        /// property.
        /// </summary>
        void CheckSelectedItems(AlfaDataSet ds, AlfaReference aRef, string propName)
        {
            AlfaStrArray currentSet = new AlfaStrArray(Cntx.GetStrValue(aRef, propName), ',');

            for (int i = 0; i < ds.Count; i++)
            {
                string sName = ds.GetString(i, "Name");

                if (currentSet.IndexOf(sName) != -1)
                    ds.Select(i, true);
            }
        }

        /// <summary>
        /// Joins the Name values of the selected rows with commas and skips empty names. A missing
        /// control or an empty selection gives "".
        /// </summary>
        string GetStatusesStr(IAlfaView aView, string aCtrlName)
        {
            string statusStr = "";

            IAlfaControl ctrl = aView.FindControl(aCtrlName);
            if (ctrl == null)
                return statusStr;

            AlfaDataSet dsCtrl = ctrl.DataSet;
            AlfaIntArray selectedIndices = dsCtrl.SelectedIndexes;

            if (selectedIndices.Count == 0)
                return "";

            for (int i = 0; i < selectedIndices.Count; i++)
            {
                string sName = dsCtrl.GetString(selectedIndices[i], "Name");

                if (sName != "")
                {
                    if (statusStr == "")
                        statusStr = sName;
                    else
                        statusStr += ("," + sName);
                }
            }

            return statusStr;
        }

        /// <summary>
        /// Returns 1 if only the first item is selected and 0 if a single other item is selected.
        /// It returns -1 for no selection, more than one selection, or a missing control. Example:
        /// both items checked gives -1.
        /// </summary>
        int GetImplementedStatus(IAlfaView aView)
        {
            IAlfaControl implStatCtrl = aView.FindControl("ImplStatusCheckedLB");

            if (implStatCtrl == null)
                return -1;

            AlfaDataSet dsCtrl = implStatCtrl.DataSet;
            if (dsCtrl.SelectedIndexes.Count == 1)
            {
                if (dsCtrl.SelectedIndexes[0] == 0)//1 -y
                    return 1;
                else//0 -n
                    return 0;
            }

            return -1;
        }

        /// <summary>
        /// Always yields three entries, and a missing control or empty Data counts as "OR".
        /// Example: operation1 "AND" with operation2 missing gives "AND,OR,OR".
        /// </summary>
        string GetOperationsStr(IAlfaView aView)
        {
            string opStr = "";
            IAlfaControl opCtr1 = aView.FindControl("operation1");
            if (opCtr1 != null && opCtr1.Data!="")
                opStr = opCtr1.Data;
            else
                opStr="OR";
                

            IAlfaControl opCtr2 = aView.FindControl("operation2");
            if (opCtr2 != null&& opCtr2.Data!="")
                opStr = opStr + "," + opCtr2.Data;
            else
                opStr = opStr + ",OR";


            IAlfaControl opCtr3 = aView.FindControl("operation3");
            if (opCtr3 != null&& opCtr3.Data!="")
                opStr = opStr + "," + opCtr3.Data;
            else
                opStr = opStr + ",OR";


            return opStr;
        }


        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;

            // wrap everything in a transaction
            Cntx.StartTransaction();

            bool bCommit = false;

            try
            {
                // get statuses string
                string sObjectStatus = GetStatusesStr(aView, "ObjectStatusCheckedLB");
                string sPlanStatus = GetStatusesStr(aView, "PlanStatusCheckedLB");
                string sReleaseStatus = GetStatusesStr(aView, "ReleaseStatusCheckedLB");
                int iImplStatus = GetImplementedStatus(aView);
                // These writes run only when bRes is true.
                AlfaInstance inst = Cntx.GetInstanceForUpdate(aView.BaseReference);
                inst.PutValue("PlanStatuses", sPlanStatus);
                inst.PutValue("ReleaseStatuses", sReleaseStatus);
                inst.PutValue("ObjectStatuses", sObjectStatus);
                inst.PutValue("ImplementStatus", iImplStatus);


                string sOperation = GetOperationsStr(aView);
                inst.PutValue("Operations", sOperation);
                    // Only reached after every write succeeds. Any exception leaves bCommit false,
                    // so the finally block rolls back.
                    bCommit = true;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
            finally
            { // commit or rollback the transaction
                Cntx.EndTransaction(bCommit);
            }
        }
    }
}
