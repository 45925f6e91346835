using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// The Business Function editor handler
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class BFN_EditorHandler : ArtifactEditorHandler
	{
		/// <summary>
		/// Name when the dialog opened, copied so later edits to the instance do not alter the
		/// value it is compared with.
		/// </summary>
		AlfaValue oldName;
		
		public BFN_EditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			try
			{
				base.OnEnterView(aView);
				//Create a copy of the old name
				oldName = Cntx.GetValue(aView.BaseReference, "Name").GetCopy();

				if(SolutionOptionsManager.GetOptions(Cntx).BusinessFunctionType == "Capability")
				{
					// An empty LevelID marks a new function in Capability mode, so a level id is
					// created once on entry.
					if(Cntx.GetStrValue(aView.BaseReference, "LevelID") == "")
					{
						//We are creating a new Business Function. Let's create a new LevelID
						BusinessFunctionManager mgr = new BusinessFunctionManager(Cntx);
						mgr.CreateLevelID(aView.BaseReference);
					}
				}
				else
				{
					//The LevelID property is not included in the Grid View
					IAlfaControl ctrl = aView.FindControlByProperty("LevelID");
					if(ctrl != null)
						ctrl.Visible = false;
				}
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// The save event handler
		/// </summary>
		/// <param name="aView">The source view</param>
		/// <param name="bRes">Flag to indicate if the operation was accepted or rejected</param>
		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			try
			{
				// A rejected dialog skips the base save, the rename propagation and the LevelID
				// update.
				if(!bRes)
					return;
				
				base.OnExitView(aView, bRes);
				AlfaValue newName = Cntx.GetValue(aView.BaseReference, "Name");
				// Related business services are renamed only when the name really changed.
				if(!AlfaTrValue.CompareValues(oldName, newName, null, null, false))
				{
					//Change the function name in the related Business Services
					BusinessServiceManager.ChangeFunctionName(Cntx, aView.BaseReference, newName);
				}
				
				if(SolutionOptionsManager.GetOptions(Cntx).BusinessFunctionType == "Capability")
				{
					//Update the LevelID Num
					CommonUtil.UpdateLevelIDNum(Cntx, aView.BaseReference);
				}
				ValidateObjectDomain(aView);
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
