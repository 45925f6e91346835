/*
 * Edits a connection that has From and To ends and fills its two service pick lists. OnEnterView
 * caches a BusinessModuleManager and both end references, which the two control-data handlers use,
 * so they rely on it having run first. Each list gets a blank first row and preselects the
 * connection's current FromService or ToService.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// The Connection editor handler
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class BMCON_EditorHandler : ArtifactEditorHandler
	{
		BusinessModuleManager bmm;
		AlfaReference fromRef = AlfaReference.Empty;
		AlfaReference toRef = AlfaReference.Empty;
		
		public BMCON_EditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			try
			{
				base.OnEnterView(aView);
				bmm = new BusinessModuleManager(Cntx);
				fromRef = Cntx.GetRefValue(aView.BaseReference, "From");
				toRef = Cntx.GetRefValue(aView.BaseReference, "To");
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	
		/// <summary>
		/// The method which populates the offered services
		/// </summary>
		/// <param name="aView">The source view</param>
		/// <param name="aCtrl">The view's control</param>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetOfferedServices(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Offered services come from the From end read in OnEnterView.
				AlfaDataSet ds = bmm.GetOfferedServices(fromRef, true);

				ds.RemoveColumn("Function");
				// Drops the Function column and puts an empty entry at the top so the choice can
				// be cleared, then selects the stored service, if any.
				ds.InsertRow(0, AlfaReference.Empty);
				
				AlfaReference svRef = Cntx.GetRefValue(aView.BaseReference, "FromService");
				ds.Select(svRef, true);
				aCtrl.DataSet = ds;
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		/// <summary>
		/// The method which populates the requested services
		/// </summary>
		/// <param name="aView">The source view</param>
		/// <param name="aCtrl">The view's control</param>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetRequestedServices(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaDataSet ds = bmm.GetRequestedServices(toRef, true);

				ds.RemoveColumn("Function");
				// Same layout as the offered list, built from the To end's requested services.
				ds.InsertRow(0, AlfaReference.Empty);

				AlfaReference svRef = Cntx.GetRefValue(aView.BaseReference, "ToService");
				ds.Select(svRef, true);
				aCtrl.DataSet = ds;
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			base.OnExitView(aView, bRes);
			if(aView.ErrorState.IsError)
				return;
		}
	}
}
