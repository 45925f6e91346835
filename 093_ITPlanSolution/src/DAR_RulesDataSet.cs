/*
 * Supplies the data-action rule list and toggles rule activity. OnGetData queries every
 * DataActionRule with its target columns and tags each row with an "Active" or "Inactive" category
 * from its IsActive value before handing the set to the pageable view. OnExecuteAction sets
 * IsActive on the selected or clicked rules inside one in-memory transaction and confirms and
 * refreshes only when every update succeeded.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class DAR_RulesDataSet: AlfaExecutable
	{
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            AlfaDataSet dataSet = new AlfaDataSet();
            // The arguments are the class, the shown columns and the sort columns, so rows are
            // ordered by TargetClass, then TargetClassOperation, then TargetClassProperty.
            AlfaSql sqlDefinition = new AlfaSql("DataActionRule", "Name,TargetClass,TargetClassOperation,TargetClassProperty,Description," +
                "IsActive", "TargetClass,TargetClassOperation,TargetClassProperty");
            dataSet = Cntx.ModelSource.GetDataSet(sqlDefinition);
            // The column index is looked up once, so the loop reads each row's flag by position.
            int isActiveColIndex = dataSet.GetColIndex("IsActive");
			
			for (int i = 0; i < dataSet.Count; i++) 
			{
                // Every row receives exactly one of the two categories, Active or Inactive.
                if (dataSet[i].GetBool(isActiveColIndex))
                    dataSet[i].AddCategory("Active");
                else
                    dataSet[i].AddCategory("Inactive");
            } 
			
            ((PageableDataSetBasedPO)anObject).DataSet = dataSet;
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Only Activate and Deactivate are handled; any other action name passes through the
            // switch with nothing done and no base handler called.
            switch (anInfo.Name)
            {
                case "Deactivate":
                    {
                        AlfaRefArray objectSet = null;

                        // A multi-select button processes the whole selection; otherwise the
                        // clicked reference is wrapped in a one-element array.
                        if (anInfo.Button.MultiSelect)
                            objectSet = anObject.GetSelection();
                        else {
                            objectSet = new AlfaRefArray();
                            objectSet.Add(anInfo.Reference);
                        }

                        // A failure on any instance sets the error state and ends the transaction
                        // with false; the message and refresh are set only after all updates
                        // succeed.
                        Cntx.ModelSource.StartInMemoryTransaction();
                        bool DoWellExecutedAll = false;
                        try {
                            for (int i = 0; i < objectSet.Count; i++)
                                Cntx.ModelSource.GetInstanceForUpdate(objectSet[i]).PutValue("IsActive", false);
                            DoWellExecutedAll = true;
                        } catch(Exception anException) {
                            anObject.ErrorState.Set(anException, AppError.Error);
                        } finally {
                            Cntx.ModelSource.EndInMemoryTransaction(DoWellExecutedAll);
                        }

                        if (DoWellExecutedAll) {
                            anInfo.Message = SolTr.Translate(AlfaInfo.InstancesDeactivated.GetDescription());
                            anInfo.NextOperation = ButtonOperation.Refresh;
                        }

                        break;
                    }

                // Same steps as Deactivate, with IsActive set to true and the activation message.
                case "Activate":
                    {
                        AlfaRefArray objectSet = null;

                        if (anInfo.Button.MultiSelect)
                            objectSet = anObject.GetSelection();
                        else {
                            objectSet = new AlfaRefArray();
                            objectSet.Add(anInfo.Reference);
                        }
                        Cntx.ModelSource.StartInMemoryTransaction();
                        bool DoWellExecutedAll = false;
                        try {
                            for (int i = 0; i < objectSet.Count; i++)
                                Cntx.ModelSource.GetInstanceForUpdate(objectSet[i]).PutValue("IsActive", true);
                            DoWellExecutedAll = true;
                        } catch(Exception anException) {
                            anObject.ErrorState.Set(anException, AppError.Error);
                        } finally {
                            Cntx.ModelSource.EndInMemoryTransaction(DoWellExecutedAll);
                        }

                        if (DoWellExecutedAll) {
                            anInfo.Message = SolTr.Translate(AlfaInfo.InstancesActivitated.GetDescription());
                            anInfo.NextOperation = ButtonOperation.Refresh;
                        }

                        break;
                    }
            }
        }

	}
}
