using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Editor handler for the merge dialog; the grid lists other business data of the same type,
	/// and on commit the selected ones are merged into the current instance.
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class BD_MergeEditorHandler : AlfaExecutable
	{
		public BD_MergeEditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
		}
	
		/// <summary>
		/// The method which populates the businesss data list
		/// </summary>
		/// <param name="aView">The source view</param>
		/// <param name="aCtrl">The view's grid</param>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetBusinessData(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				((AlfaControl)aCtrl).ClearData();
			
				AlfaReference objType = Cntx.GetRefValue(aView.BaseReference, "Type");
				AlfaSql sql = new AlfaSql("BusinessData", "Name,Version", "Name,Version");
				// The type reference is concatenated into the filter text, so every business data
				// whose Type contains this one is listed.
				sql.Where = "Type" + " CONTAINS '" + objType + "'";
				AlfaDataSet ds = Cntx.GetDataSet(sql);
			
				//Remove the current instance
				ds.Rows.Remove(aView.BaseReference);
				// The current instance is removed from the rows before binding, so it can never be
				// picked as a merge source into itself.
				aCtrl.DataSet = ds;
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		/// <summary>
		/// The merge handler
		/// </summary>
		/// <param name="aView">The source view</param>
		/// <param name="bRes">Flag which indicates if the current operation was commited or rejected</param>
		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			try
			{
				// A rejected dialog merges nothing.
				if(!bRes)
					return;
			
				IAlfaControl ctrl = aView.FindControl("lbxData");
				if(ctrl == null)
					return;
				
				AlfaRefArray arr = ctrl.DataSet.Selection;
				// The error is raised rather than returned silently, so a commit with an empty
				// selection is reported to the user through the view's error state.
				if(arr.Count == 0)
					throw new AlfaSolutionException(SolTr.Translate("You must select one or more business data in order to merge business data."));
				
				BusinessObjectManager.MergeBusinessData(Cntx, aView.BaseReference, arr, true);
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
