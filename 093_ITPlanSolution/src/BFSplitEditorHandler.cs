using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Handler for both split and merge of business functions; the view's Parameters value "Split"
	/// chooses the split, any other value chooses merge.
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class BFSplitEditorHandler : AlfaExecutable
	{
		public BFSplitEditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
		}
	
		/// <summary>
		/// The method which populates the business functions list
		/// </summary>
		/// <param name="aView">The source view</param>
		/// <param name="aCtrl">The view's grid</param>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetFunctions(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				((AlfaControl)aCtrl).ClearData();
			
				AlfaReference catRef = Cntx.GetRefValue(aView.BaseReference, "Category");
				AlfaRefArray refs = BusinessFunctionManager.GetBusinessFunctionsFromCategory(Cntx, catRef);
				//Remove the current instance
				refs.Remove(aView.BaseReference);
				AlfaDataSet ds = Cntx.GetDataSet(refs, "Name", "Name");
				aCtrl.DataSet = ds;
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		/// <summary>
		/// The split handler
		/// </summary>
		/// <param name="aView">The source view</param>
		/// <param name="bRes">Flag which indicates if the current operation was commited or rejected</param>
		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			try
			{
				if(!bRes)
					return;
			
				IAlfaControl ctrl = aView.FindControl("lbxFunctions");
				if(ctrl == null)
					return;
				
				AlfaRefArray arr = ctrl.DataSet.Selection;
				if(arr.Count == 0)
					throw new AlfaSolutionException(SolTr.Translate("You must select one or more business functions in order to proceed with the split/merge function."));
				
				if(aView.Parameters == "Split")
				{
					// In a split the current function is spread over the selected ones and then
					// deleted.
					BusinessServiceManager.SplitBusinessFunction(Cntx, aView.BaseReference, arr);
					//Delete the basereference (merged) business function
					Cntx.DeleteInstance(aView.BaseReference);
				}
				else
				{
					// In a merge the selected functions are folded into the current one and then
					// deleted; the current one is kept.
					BusinessServiceManager.MergeBusinessFunctions(Cntx, aView.BaseReference, arr);
					//Delete the splitted business functions
					for(int i=0 ; i<arr.Count ; i++)
						Cntx.DeleteInstance(arr[i]);
				}
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
