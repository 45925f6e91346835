/*
 * Builds one project-wide list of as-is and solution applications and peripherals for an editor's
 * controls, with one row pre-selected from the view's "FromOwner" or "ToOwner" field. Both data
 * callbacks share GetOwnerDataSet and report any exception through the view's error state instead
 * of throwing.
 */
using System;
using System.Linq;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class IF_SOL_EditorHandler : IF_APP_EditorHandler
	{
		public IF_SOL_EditorHandler() : base()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			base.OnEnterView(aView);

		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetFromOwnerObjects(IAlfaView aView, IAlfaControl aCtrl) 
		{
			try
			{
				// Cleared first so that an empty list or a thrown error leaves the control with no
				// data rather than its previous set.
				aCtrl.DataSet = null;
				AlfaDataSet dsAll = GetOwnerDataSet(aView.BaseReference);

				if (!AlfaDataSet.IsNullOrEmpty(dsAll))
				{
					AlfaReference demandRef = Cntx.GetRefValue(aView.BaseReference, "FromOwner");
					// Only a non-empty reference is passed on to the list's Select call.
					if (!demandRef.IsEmpty)
						dsAll.Select(demandRef, true);
				
					aCtrl.DataSet = dsAll;
				}
			}
			catch (Exception err)
			{
				aView.ErrorState.Set(err, AppError.Error);
			}

		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetToOwnerObjects(IAlfaView aView, IAlfaControl aCtrl) 
		{
			try
			{
				aCtrl.DataSet = null;
				AlfaDataSet dsAll = GetOwnerDataSet(aView.BaseReference);

				if (!AlfaDataSet.IsNullOrEmpty(dsAll))
				{
					AlfaReference demandRef = Cntx.GetRefValue(aView.BaseReference, "ToOwner");
					if (!demandRef.IsEmpty)
						dsAll.Select(demandRef, true);
				
					aCtrl.DataSet = dsAll;
				}
			}
			catch (Exception err)
			{
				aView.ErrorState.Set(err, AppError.Error);
			}

		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			// When bRes is false, the method returns before the base exit logic runs.
			if (!bRes)
				return;

			base.OnExitView(aView, bRes);

			bool bError = aView.ErrorState.IsError;
		}

		protected override void CheckOwnerControls(IAlfaView aView)
		{
			int iApplicationCid  = Cntx.GetClassId("Application");
			int iPeripheralCid  = Cntx.GetClassId("Peripheral");
			int iAsIsSolutionCid  = Cntx.GetClassId("SolutionApplication");
			int iToBeSolutionCid = Cntx.GetClassId("SolutionPeripheral");

			// Passed to the base overload as the owner classes accepted for "CreateSolIF", with 0
			// listed beside the four looked-up class ids.
			int[] aAllowed = { 0, iApplicationCid, iPeripheralCid, iAsIsSolutionCid, iToBeSolutionCid };

		  	CheckOwnerControls(aView, "CreateSolIF", aAllowed);
		}

		AlfaDataSet GetOwnerDataSet(AlfaReference aBaseRef)
		{
			AlfaReference projectRef = Cntx.GetRefValue(aBaseRef, "Project");
			AlfaRefArray asIsApplRefs = ArchitecturePlanManager.GetAsIsApplications(Cntx, projectRef);
			asIsApplRefs.Adjoin(ArchitecturePlanManager.GetAsIsPeripherals(Cntx, projectRef));

			AlfaDataSet dsAll = Cntx.GetDataSet(asIsApplRefs, "Name,Version", "");
			// Falls back to an empty set with the same columns so the merge below still has a
			// target.
			if (dsAll == null)
				dsAll = Cntx.CreateDataSet("Name,Version", "");

			// The as-is rows lack "Deleted", so it is added with false before the solution rows,
			// which carry it, are merged in.
			dsAll.AddColumn("Deleted", AlfaValueType.Boolean, false);

			AlfaRefArray toBeApplRefs = ArchitecturePlanManager.GetSolutionApplications(Cntx, projectRef);
			toBeApplRefs.Adjoin(ArchitecturePlanManager.GetSolutionPeripherals(Cntx, projectRef));

			AlfaDataSet dsToBe = Cntx.GetDataSet(toBeApplRefs, "Name,Version,Deleted", "");
			dsAll.AddDataSet(dsToBe, false);

			dsAll.AddColumn("Comment", AlfaValueType.String, false);

			int iApplCid = Cntx.GetClassId("Application");
			string sRetiredName = ObjectStateManager.GetRetiredStateName(Cntx);
			sRetiredName = Tr.TranslateMM(sRetiredName);
			// Rows whose class is not Application get a comment such as " *** <retired name>
			// <class caption> ***", with the retired name only when Deleted is true. Application
			// rows get no comment here.
			for (int i = 0; i < dsAll.Count; i++)
			{
				AlfaReference asIsRef = dsAll[i].Reference;
				if (asIsRef.ClassId != iApplCid)
				{
					string sClassName = Cntx.GetClassCaption(asIsRef);

					bool bDeleted = dsAll.GetBool(i, "Deleted");
					dsAll.SetValue(dsAll[i], "Comment", string.Format(" *** {0}{1} ***", (bDeleted ? sRetiredName + " " : ""), sClassName)); 
				}
			}

			// "Deleted" was needed only to build the comments, so the returned set keeps Name,
			// Version and Comment, sorted by Name and then Version.
			dsAll.RemoveColumn("Deleted");
			dsAll.SortColumns.Clear();
			dsAll.SortColumns.Add("Name");
			dsAll.SortColumns.Add("Version");

			dsAll.Sort();

			return dsAll;
		}
	}
}
