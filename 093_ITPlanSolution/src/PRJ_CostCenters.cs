/*
 * Lists and maintains cost-centre allocations for the base object. For Project-type objects,
 * OnGetData shows the data set from CostCentreManager, and adding or detaching rows creates or
 * deletes allocation objects through that manager. For any other type it shows scenario
 * allocations read directly through a join.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class PRJ_CostCenters : AlfaExecutable
	{
		public PRJ_CostCenters()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				if (Cntx.GetStrValue(anObject.BaseReference, "Type") != "Project")
				{
					GetCCScenarioDataSet(anObject);
					return;
				}
				CostCentreManager ccMngr = new CostCentreManager(Cntx);
				anObject.DataSet = ccMngr.CreateObjectCostCentresDataSet(anObject.BaseReference);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Does nothing when the added reference already has a row, so a duplicate add
				// creates no second allocation.
				if (anObject.DataSet != null && anObject.DataSet.Rows.IndexOf(anInfo.Reference) != -1)
				{
					return;
				}
				CostCentreManager ccMngr = new CostCentreManager(Cntx);
				ccMngr.CreateCCAllocationObject(anInfo.Reference, anObject.BaseReference);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public void OnDetachInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anObject.DataSet == null)
				{
					return;
				}
				// Rows are found by the detached reference, but the object deleted is the
				// allocation held in the row's CCA column; a reference with no row is ignored.
				int i = anObject.DataSet.Rows.IndexOf(anInfo.Reference);
				if (i != -1)
				{
					AlfaReference allocObj = anObject.DataSet.GetReference(i, "CCA");
					CostCentreManager ccMngr = new CostCentreManager(Cntx);
					ccMngr.DeleteCCAllocationObject(allocObj);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}


		/// <summary>
		/// Reads each cost centre joined to CCAllocScenario rows whose Object is the base
		/// reference, sorted by name. The qualified columns are renamed so the column infos below
		/// can look them up by short name.
		/// </summary>
		private void GetCCScenarioDataSet(AlfaPresentationDataSet anObj)
		{
			AlfaSql sql = new AlfaSql("CostCentre", "CostCentre.Name,CostCentre.ERPCostCentreID,CostCentre.ERPInstanceID,CCAllocScenario.Allocation", "CostCentre.Name");
			sql.Join = "INNERJOIN CCAllocScenario ON CCAllocScenario.CostCentre = CostCentre.RefStr";
			sql.Where = string.Format("CCAllocScenario.Object = '{0}'", anObj.BaseReference);
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			ds.RenameColumn("CostCentre.Name", "Name");
			ds.RenameColumn("CostCentre.ERPCostCentreID", "ERPCostCentreID");
			ds.RenameColumn("CostCentre.ERPInstanceID", "ERPInstanceID");
			ds.RenameColumn("CCAllocScenario.Allocation", "Alloc");
			ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"));
			ds.Info.CreateColInfo(SolTr.Translate("ERP Cost Center ID"), ds.GetColIndex("ERPCostCentreID"));
			ds.Info.CreateColInfo(SolTr.Translate("ERP Instance ID"), ds.GetColIndex("ERPInstanceID"));
			ds.Info.CreateColInfo(SolTr.Translate("Allocation in %"), ds.GetColIndex("Alloc"));
			anObj.DataSet = ds;
		}
	}
}
