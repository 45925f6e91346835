/*
 * Fills two pickers for the object: all IT plans, and the application maps that belong to the
 * object's stored ITPlan. Each list starts with an empty "None" row. The row matching the object's
 * stored reference is pre-selected, or "None" if no row matches.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{	
	[AlfaClass("EditorHandler")]
	public class ObjectMapStateTransformationMatrixEditorHandler : AlfaExecutable
	{
		public ObjectMapStateTransformationMatrixEditorHandler() { }

		#region Controller

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetITPlans(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaSql sql = new AlfaSql("ITPlan", "Name");
				aCtrl.DataSet = Cntx.GetDataSet(sql);

				if (aCtrl.DataSet == null)
					return;

				// The None row is inserted before the references are read, so the loop indexes
				// below match the row positions.
				aCtrl.DataSet.InsertRow(0, AlfaReference.Empty); // None

				AlfaReference selRef = Cntx.GetRefValue(aView.BaseReference, "ITPlan");
				AlfaRefArray aRefs = aCtrl.DataSet.GetRowsReferences();
				bool bFound = false;

				for (int j = 0; j < aRefs.Count; j++)
				{
					if (aRefs[j].Equals(selRef))
					{
						aCtrl.DataSet.Select(j, true);
						bFound = true;
					}
				}

				if (!bFound)
					aCtrl.DataSet.Select(0, true);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetITMaps(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaSql sql = new AlfaSql("ApplicationMap", "Name,ITPlan", "Name");
				aCtrl.DataSet = Cntx.GetDataSet(sql);
				AlfaReference selPlanRef = Cntx.GetRefValue(aView.BaseReference, "ITPlan");

				// Iterates backwards so that removing a row does not skip the one after it.
				for (int i = aCtrl.DataSet.Count - 1; i >= 0; i--)
				{
					if (!aCtrl.DataSet.GetReference(i, "ITPlan").Equals(selPlanRef))
						aCtrl.DataSet.Rows.RemoveAt(i);
				}

				// Index 1 is the ITPlan column from the requested column list "Name,ITPlan".
				aCtrl.DataSet.RemoveColumn(1); // Remove ITPlan column.
				aCtrl.DataSet.InsertRow(0, AlfaReference.Empty); // None

				// If only the None row is left, the method returns without selecting any row.
				if (aCtrl.DataSet.Count == 1)
					return;

				AlfaReference selRef = Cntx.GetRefValue(aView.BaseReference, "ITMap");
				AlfaRefArray aRefs = aCtrl.DataSet.GetRowsReferences();
				bool bFound = false;

				for (int j = 0; j < aRefs.Count; j++)
				{
					if (aRefs[j].Equals(selRef))
					{
						aCtrl.DataSet.Select(j, true);
						bFound = true;
					}
				}

				if (!bFound)
					aCtrl.DataSet.Select(0, true);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		#endregion
	}
}
