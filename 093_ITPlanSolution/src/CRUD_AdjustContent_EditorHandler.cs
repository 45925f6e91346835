/*
 * Adjusts which data and objects a CRUD matrix excludes. OnEnterView takes the matrix and two
 * source data sets from the activating view's globals. Each presentation callback copies its
 * source, adds an Exclude check column and ticks rows already in the matrix's exclusion list.
 * OnExitView reads the ticks back from the dsData and dsObjects controls and replaces the matrix's
 * lists.
 */
using System;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class CRUD_AdjustContent_EditorHandler : AlfaExecutable
	{
		private AlfaDataSet dsData;
		private AlfaDataSet dsObjects;
		private ObjectCRUDMatrix_Ex crudMatrix;
		
		public CRUD_AdjustContent_EditorHandler()
		{
		}
		
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try {
				// Without a CRUDMatrix global the data sets are not read, so the presentation
				// callbacks show nothing and OnExitView returns at once.
				crudMatrix = (ObjectCRUDMatrix_Ex)aView.Activator.Globals["CRUDMatrix"];
				if (crudMatrix == null)
					return;
				dsData = (AlfaDataSet)aView.Activator.Globals["dsData"];;
				dsObjects = (AlfaDataSet)aView.Activator.Globals["dsObjects"];;				
				
			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetBusinessData(AlfaPresentationDataSet anObject)
		{
		  try {
				// Nothing is shown when the source is null or empty.
				if (AlfaDataSet.IsNullOrEmpty(dsData))
					return;
				AlfaDataSet ds = Cntx.CreateDataSet("", "");
		    // Works on a copy, so the Exclude column is not added to the shared dsData.
		    ds.CopyFrom(dsData);
				ds.AddColumn("Exclude", AlfaValueType.Boolean, false);
				ds.Info = new AlfaDataSetInfo();
				// Name takes a width of 90 and Exclude a width of 10.
				ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 90, false);
				ds.Info.CreateColInfo(SolTr.Translate("Exclude"), ds.GetColIndex("Exclude"), 10, false);
				for (int i = 0; i < crudMatrix.ExcludedData.Count; i++) {
					// Each excluded entry is looked up among the copied rows. Entries with no
					// matching row are skipped, so only listed rows get ticked.
					int idx = ds.Rows.IndexOf(crudMatrix.ExcludedData[i]);
					if (idx != -1)
						ds.PutValue(idx, "Exclude", true);
				}
				((PageableDataSetBasedPO)anObject).DataSet = ds;
		  } catch (Exception ex) {
				anObject.ErrorState.Set(ex, AppError.Error);
		  }
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetObjects(AlfaPresentationDataSet anObject)
		{
		  try {
				if (AlfaDataSet.IsNullOrEmpty(dsObjects))
					return;
				AlfaDataSet ds = Cntx.CreateDataSet("", "");
		    ds.CopyFrom(dsObjects);
				ds.AddColumn("Exclude", AlfaValueType.Boolean, false);
				ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 90, false);
				ds.Info.CreateColInfo(SolTr.Translate("Exclude"), ds.GetColIndex("Exclude"), 10, false);
				for (int i = 0; i < crudMatrix.ExcludedObjects.Count; i++) {
					int idx = ds.Rows.IndexOf(crudMatrix.ExcludedObjects[i]);
					if (idx != -1)
						ds.PutValue(idx, "Exclude", true);
				}
				((PageableDataSetBasedPO)anObject).DataSet = ds;
		  } catch (Exception ex) {
				anObject.ErrorState.Set(ex, AppError.Error);
		  }
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public virtual void OnExitView(IAlfaView aView, bool bRes)
		{
			if (crudMatrix == null)
				return;
			
			// Runs only on an accepted exit. Each list is replaced only when its control has rows,
			// so an empty or missing control leaves the earlier exclusions in place.
			if (bRes) {
				try {
					AlfaDataSet dataDs = aView.GetControlDataSet("dsData");
					if (!AlfaDataSet.IsNullOrEmpty(dataDs)) {
						AlfaRefArray res = new AlfaRefArray();
						for (int i = 0; i < dataDs.Count; i++) {
							if (dataDs.GetBool(i, "Exclude"))
								res.Add(dataDs[i].Reference);
						}
						// Replaces the exclusion list with the references of the ticked rows. For
						// example, ticking rows 0 and 3 of four leaves exactly those two
						// references excluded.
						crudMatrix.ExcludedData.Set(res);
					}
					
					dataDs = aView.GetControlDataSet("dsObjects");
					if (!AlfaDataSet.IsNullOrEmpty(dataDs)) {
						AlfaRefArray res = new AlfaRefArray();
						for (int i = 0; i < dataDs.Count; i++) {
							if (dataDs.GetBool(i, "Exclude"))
								res.Add(dataDs[i].Reference);
						}
						crudMatrix.ExcludedObjects.Set(res);
					}
					
				} catch (Exception ex) {
					aView.ErrorState.Set(ex, AppError.Error);
				}
			}
		}
	}
}
